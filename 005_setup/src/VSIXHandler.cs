/*
 * Copies a template package to a temporary file and edits that copy in place as an Open Packaging
 * Conventions zip. CreateTmpFromTemplate opens the copy read-write and hands it to the private
 * constructor. AddFile writes parts into it. Close or Dispose then flushes the package to the file
 * named by PackageName.
 */
using System.IO.Packaging;
using System.IO;
using System;
using Microsoft.Win32;

namespace setup
{
    public class VSIXHandler : IDisposable
    {
        private Package m_package;
        private string m_strPackageFileName;

        public VSIXHandler()
        {
            m_strPackageFileName = null;
            m_package = null;
        }
        private VSIXHandler(string strPackageFileName, Package pack)
        {
            m_strPackageFileName = strPackageFileName;
            m_package = pack;
        }

        public static VSIXHandler CreateTmpFromTemplate(string strSrcFileName)
        {
            VSIXHandler vsix;
            string strPackage = Path.GetTempFileName();
            // Overwrite is required because GetTempFileName has already created an empty file at
            // that path.
            File.Copy(strSrcFileName, strPackage, true);
            // Clearing attributes such as read-only lets the copy be opened with ReadWrite access.
            File.SetAttributes(strPackage, FileAttributes.Normal);
            Package z = Package.Open(strPackage, FileMode.Open, FileAccess.ReadWrite);
            vsix = new VSIXHandler(strPackage, z);
            return vsix;
        }
        public virtual void Dispose()
        {
            Close();
            m_strPackageFileName = null;
        }
        private string GetContentTypeFromExt(string strExt)
        {
            string strRet;
            // For example ".XML" is looked up as HKEY_CLASSES_ROOT\.xml; a missing key or value
            // gives an empty content type.
            string strKeyName = "HKEY_CLASSES_ROOT\\" + strExt.ToLower();
            strRet = Microsoft.Win32.Registry.GetValue(strKeyName, "Content Type", null) as string;
            if (strRet == null)
            {
                strRet = "";
            }
            return strRet;
        }
        public virtual void AddFile(Stream streamFile, string strFileRelName)
        {
            PackagePart p;
            Uri u;
            string strExt = Path.GetExtension(strFileRelName);
            string strCT = GetContentTypeFromExt(strExt);
            // Create the part corresponding to the file
            u = PackUriHelper.CreatePartUri(new Uri(strFileRelName, UriKind.Relative));
            // Deleting first lets a file be added again under the same name, which CreatePart
            // would otherwise reject.
            if (m_package.PartExists(u))
            {
                m_package.DeletePart(u);
            }
            p = m_package.CreatePart(u, strCT, CompressionOption.Normal);

            Stream stream = p.GetStream();
            byte[] arrData = new byte[4096];
            int nRead;
            do
            {
                // Reads 4096-byte blocks until Read returns zero, copying from the stream's
                // current position to its end.
                nRead = streamFile.Read(arrData, 0, arrData.Length);
                if (nRead != 0)
                {
                    stream.Write(arrData, 0, nRead);
                }
            }
            while (nRead != 0);
            stream.Close();
        }
        public virtual void AddFile(string strFileFullPath, string strFileRelName)
        {
            using (Stream stream = File.OpenRead(strFileFullPath))
            {
                AddFile(stream, strFileRelName);
            }
        }

        public void Close()
        {
            if (m_package != null)
            {
                m_package.Flush();
                // flush the changes to the zip file 
                m_package.Close();
                // Clearing the field makes a second Close or Dispose do nothing.
                m_package = null;
            }
        }
        public string PackageName
        {
            get { return m_strPackageFileName; }
        }
    }
}
