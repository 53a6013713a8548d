/*
 * Contract for reading or writing an object of a given type, with optional compression.
 */
using System;

namespace Advanced.FileProcessing
{
   public interface IFileService
    {
         object Open(string filename, Type type, FileCompression compression);
         void Save(string filename, Type type, FileCompression compression, object obj);
    }
}
