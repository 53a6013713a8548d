/*
 * Compression choices that callers pass to a file service; None is the default value.
 */
namespace Advanced.FileProcessing
{
    public enum FileCompression { None, GZip };
}
