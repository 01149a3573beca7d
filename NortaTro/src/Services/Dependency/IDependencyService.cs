namespace NortaTro.Services.Dependency
{
    /// <summary>
    /// Lookup of platform implementations (Xamarin DependencyService behind an interface).
    /// </summary>
    public interface IDependencyService
    {
        T Get<T>() where T : class;
    }
}
