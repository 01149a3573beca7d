/*
 * Forwards each service lookup straight to the Xamarin.Forms dependency service, adding no logic
 * of its own.
 */
using Xamarin.Forms;

namespace NortaTro.Services.Dependency
{
   public class DependencyService : IDependencyService
   {
      public T Get<T>() where T : class
      {
         return Xamarin.Forms.DependencyService.Get<T>();
      }
   }
}
