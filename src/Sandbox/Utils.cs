/*
 * Lazily walks a directory tree with an explicit stack, yielding the root first and then its
 * entries depth-first. Because the stack is last-in first-out, children come out in reverse of the
 * order GetFileSystemInfos lists them.
 */
using System.Collections.Generic;
using System.IO;

namespace Sandbox
{
    public static class Utils
    {
        public static IEnumerable<FileSystemInfo> GetAllFilesAndDirectories(string dir, bool subdirs=true)
        {
            var dirInfo = new DirectoryInfo(dir);

            var stack = new Stack<FileSystemInfo>();
            stack.Push(dirInfo);
            
            int depth = 0;            
            while (stack.Count > 0)
            {
                var last = stack.Pop();
                var lastDir = last as DirectoryInfo;
                if (lastDir != null)
                {
                    // depth counts directories already opened. So with subdirs false, every
                    // directory after the root is skipped, neither yielded nor opened, while the
                    // root's files still come out.
                    if (!subdirs && depth >= 1)
                        continue;

                    yield return lastDir;
                    foreach(var info in lastDir.GetFileSystemInfos())
                        stack.Push(info);                     
                    depth++;
                }
                else
                {
                    yield return last;
                }
            }
        }
    }
}
