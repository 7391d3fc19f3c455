/*
 * Puts a file list into the order given by the text lines of a metafile, matching each trimmed
 * line against FileName with IsCIEQ.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Helpers;

    using System.Collections.Generic;

    public static class FileSort
    {
        /// <summary>
        /// Упорядочивает файлы по списку имён из $ORDER.INF; файлы не из списка остаются после них в прежнем порядке
        /// </summary>
        public static List<TFile> SortFiles<TFile>(MetaFile orderInfo, List<TFile> files) where TFile : BFile
        {
            // With no order file, no text stream or no list, the list is returned untouched.
            if(orderInfo.IsNull() || orderInfo.TextStream.IsNull() || files.IsNull())
            {
                return files;
            }

            string[] order = orderInfo.TextStream.Data.ToStrings();
            List<TFile> sorted = new List<TFile>(files.Count);

            foreach(string name in order)
            {
                for(int i = 0; i < files.Count; i++)
                {
                    // A file is taken at most once, at the first line that names it. Lines
                    // "B.TXT", "A.TXT" with files A, C, B give B, A, C.
                    if(!sorted.Contains(files[i]) && files[i].FileName.IsCIEQ(name.Trim()))
                    {
                        sorted.Add(files[i]);
                    }
                }
            }

            foreach(TFile file in files)
            {
                if(!sorted.Contains(file))
                {
                    sorted.Add(file);
                }
            }

            // The caller's own list is refilled and returned, so other holders of it see the new
            // order.
            files.Clear();
            files.AddRange(sorted);

            return files;
        }
    }
}
