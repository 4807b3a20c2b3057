/*
 * File existence checks, renames, and reading a file as an array of lines.
 */
using System;

namespace EmailScanningSettingsUI
{
    public interface IFilesystemServices
    {
        bool FileExists(String path);
        void RenameFile(String source, String destination);
        String[] ReadLinesFromFile(String path);
    }
}
