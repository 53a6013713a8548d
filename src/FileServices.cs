/*
 * Forwards Open and Save unchanged to an IFileService given at construction, so the file format
 * depends on which implementation is passed in.
 */
using System;

namespace Advanced.FileProcessing
{
    public class FileServices
    {
        /// <summary>
        /// This field is not null-checked; a null service fails on the first Open or Save call.
        /// </summary>
        private IFileService fileService;
        public FileServices(IFileService fileService)
        {
            this.fileService = fileService;
        }
        public object Open(string filename, Type type, FileCompression compression)
        {
            return fileService.Open(filename, type, compression);
        }
        public void Save(string filename, Type type, FileCompression compression, object obj)
        {
            fileService.Save(filename, type, compression, obj);
        }
    }
}
