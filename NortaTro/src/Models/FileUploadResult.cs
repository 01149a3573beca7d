/*
 * Reports the outcome of a file upload. Success sits next to ErrorCode and ErrorMessage, and the
 * length and user id are kept as strings.
 */
namespace NortaTro.Models
{
    public  class FileUploadResult
    {
        public string LocalFilePath { get; set; }
        public string FileName { get; set; }
        public string FileLength { get; set; } 
        public string Data { get; set; } 
        public string DocumentNumber { get; set; }
        public string ModUserId { get; set; }
        public string ServerFilePath { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool Success { get; set; }
    }
}
