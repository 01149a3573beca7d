/*
 * A plain id and name pair used as an entry in a file-type picker.
 */
namespace NortaTro.Models
{
    public class FileTypePickerModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
