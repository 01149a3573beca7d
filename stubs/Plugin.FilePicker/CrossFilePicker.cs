// Stand-in for Xamarin.Plugin.FilePicker: the file picker. There is no file browser: PickFile waits until the
// device supplies a file (Supply; null cancels), or takes a file supplied before.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath) { FilePath = filePath; }
        public string FilePath { get; }
        public string FileName => Path.GetFileName(FilePath);
        public Stream GetStream() => File.OpenRead(FilePath);
    }
}

namespace Plugin.FilePicker
{
    public class FilePickerImplementation
    {
        private TaskCompletionSource<FileData> _waiting;
        private string _supplied;

        internal bool Supply(string file)
        {
            var waiting = _waiting;
            _waiting = null;
            if (waiting == null)
            {
                _supplied = file;
                return false;
            }
            waiting.SetResult(file == null ? null : new FileData(file));
            return true;
        }

        public Task<FileData> PickFile()
        {
            if (_supplied != null)
            {
                var file = new FileData(_supplied);
                _supplied = null;
                return Task.FromResult(file);
            }
            _waiting = new TaskCompletionSource<FileData>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _waiting.Task;
        }
    }

    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();

        /// <summary>
        /// The device's input: the file the person picks (null: cancelled). Returns whether a pick was waiting;
        /// otherwise the file is kept for the next one.
        /// </summary>
        public static bool Supply(string file) => Current.Supply(file);
    }
}
