/*
 * Wraps a System.IO.Packaging package file. CreateOpen or Open binds a file, AddFile writes
 * compressed parts from streams, GetFile reads a part back, and Close or Dispose releases the
 * file. The package path is static, so it works as one process-wide open flag: while any instance
 * holds a package, CreateOpen and Open throw on every instance until that one closes.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace MyPageEditor
{
    public class ZipPackager : IDisposable
    {
        #region フィールド

        /// <summary>
        /// A non-empty value means some instance has a package open; Close resets it to empty.
        /// </summary>
        private static string m_PackagePath;

        private Package package;

        #endregion

        #region 構築・破棄
        public ZipPackager()
        {
        }

        public ZipPackager(string packagePath)
        {
            this.CreateOpen(packagePath);
        }

        #endregion

        /// <summary>
        /// FileMode.Create replaces any existing file at the path with an empty package.
        /// </summary>
        public void CreateOpen(string packagePath)
        {
            if(string.IsNullOrEmpty(m_PackagePath))
            {
                m_PackagePath = packagePath;
                package = Package.Open(packagePath, FileMode.Create);
            }
            else
            {
                throw new IOException("Already Opened.");
            }
        }

        public void Open(string packagePath)
        {
            if(string.IsNullOrEmpty(m_PackagePath) && File.Exists(packagePath))
            {
                m_PackagePath = packagePath;
                package = Package.Open(packagePath, FileMode.Open);
            }
            else
            {
                throw new IOException("File not found.");
            }
        }

        public void Close()
        {
            if(package != null)
            {
                package.Close();
                package = null;
                m_PackagePath = string.Empty;
            }
        }

        public void AddFile(string filePath, Stream fileStream, string contentType)
        {
            if(package != null)
            {
                // CreatePartUri takes a relative path and roots it, so "images/a.png" becomes the
                // part "/images/a.png". A second part with the same URI makes CreatePart throw.
                var partUri = PackUriHelper.CreatePartUri(new Uri(filePath, UriKind.Relative));
                var packageFile = package.CreatePart(partUri, contentType, CompressionOption.Maximum);

                CopyStream(fileStream, packageFile.GetStream());
            }
            else
            {
                throw new IOException("Not Open.");
            }
        }

        public Stream GetFile(string filePath)
        {
            if(package != null)
            {
                // The path is used as given, so it must already be a part URI such as
                // "/images/a.png". GetPart throws when no such part exists.
                var partUri = new Uri(filePath, UriKind.RelativeOrAbsolute);
                var packageFile = package.GetPart(partUri);

                return packageFile.GetStream(FileMode.Open);
            }
            else
            {
                return null;
            }
        }

        #region メソッド

        private static void CopyStream(Stream source, Stream target)
        {
            var buffer = new byte[4096];
            int size;
            // Rewinding copies the whole source whatever its current position, so the source must
            // be seekable.
            source.Seek(0, SeekOrigin.Begin);
            while((size = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, size);
            }
        }

        #endregion

        public void Dispose()
        {
            // A second call does nothing, because Close has already released the package.
            this.Close();
        }
    }
}
