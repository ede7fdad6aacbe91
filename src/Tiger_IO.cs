using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security;
using System.Text;

namespace BrainTrainer
{
    /// <summary>
    /// Resolves data file paths against several base directories and checks each file listed in
    /// DataFiles.tcs once against its recorded SHA-256 hash.
    /// </summary>
    class Tiger_IO
    {
        /// <summary>
        /// Parallel lists: s_hlxFoundList[i] is the relative path whose expected hash is
        /// s_hlxHashList[i], so they must always be appended together.
        /// </summary>
        protected static List<String> s_hlxFoundList;
        /// <summary>
        /// Relative paths already hashed in this run, so each file is read and hashed at most once.
        /// </summary>
        protected static List<String> s_hlxFoundThisTimeList;
        protected static List<Byte[]> s_hlxHashList;

        protected static Boolean s_bInitialChecksumError = false;
        protected static String s_hInitialDirectory = null;

        /// <summary>
        /// True only while Initialise runs. Missing or mismatching files set
        /// s_bInitialChecksumError only while this is set.
        /// </summary>
        protected static Boolean s_bInitialising = false;

        // Descirbe our file system, as it was when we started the app, so we can correctly locate files even if apps are started from other directories.
        public static void Initialise()
        {
            s_bInitialising = true;

            // Captured at start-up as the first directory ToSafePathRead searches, before later
            // code can change the current directory.
            s_hInitialDirectory = Environment.CurrentDirectory;

            s_hlxFoundList          = new List<String>(32);
            s_hlxFoundThisTimeList  = new List<String>(32);
            s_hlxHashList           = new List<Byte[]>(32);

            s_bInitialChecksumError = false;

            if( !Directory.Exists( Tiger_IO.GetUserSaveDir() ) )
            {
                Directory.CreateDirectory( Tiger_IO.GetUserSaveDir() );
            }

            BinaryReader hReader = null;

            try
            {
                // Any failure to open the list, including a missing file, is recorded as a
                // checksum error instead of being thrown.
                hReader = new BinaryReader(File.Open(Tiger_IO.AppendDataPath("DataFiles.tcs"), FileMode.Open, FileAccess.Read), Encoding.Unicode);
            }
            catch ( Exception hEX )
            {
                s_bInitialChecksumError = true;

                if (hEX is IDisposable)
                {
                    ((IDisposable)hEX).Dispose();
                }
            }

            if (hReader != null)
            {
                const String kszHEADER      = "TIGER_BRAIN_TRAINER_FILE";
                String szHeader             = null;

                Int32 iVersion;

                Boolean bFailed = false;

                // First check header text.
                try
                {
                    // A failed header read skips the rest without throwing. Only a wrong header
                    // text or version throws.
                    szHeader    = hReader.ReadString();
                }
                catch (Exception)
                {
                    bFailed = true;
                }

                if (!bFailed)
                {
                    // The header must match exactly, case included.
                    if ( String.Compare( kszHEADER, szHeader ) == 0 )
                    {
                        // Now the version number.
                        iVersion = hReader.ReadInt32();

                        // Only version 0 is understood; it is the layout UpdateHashes writes.
                        if (iVersion == 0)
                        {
                            Int32 iNumFilesFound = hReader.ReadInt32();
                            Int32 iBytes;

                            // Read in all the file hashes/paths.
                            for (Int32 iIndex = 0; iIndex < iNumFilesFound; iIndex++)
                            {
                                // Each record is an Int32 byte count, that many hash bytes, then
                                // the relative path string. A SHA-256 entry is 4 + 32 bytes plus
                                // the string.
                                iBytes = hReader.ReadInt32();
                                s_hlxHashList.Add(hReader.ReadBytes(iBytes));
                                s_hlxFoundList.Add(hReader.ReadString());
                            }

                            // Pretend we upen every file to get it's true path and that we've checked it's hash.
                            // This makes sure our app doesn't try and open files by relative path, since the user may have fiddled with the file system
                            // after our process began, or our process may have been given a different current directory.
                            for (Int32 iIndex = 0; iIndex < iNumFilesFound; iIndex++)
                            {
                                // s_bInitialising is still true here, so a listed file that is
                                // absent or whose hash differs sets s_bInitialChecksumError.
                                Tiger_IO.ToSafePathRead(s_hlxFoundList[iIndex]);
                            }
                        }
                        else
                        {
                            throw new Tiger_Generic_Exception("Error, unrecognised version number");
                        }
                    }
                    else
                    {
                        throw new Tiger_Generic_Exception("Error, file is not of the correct type");
                    }
                }
                hReader.Close();
            }

            s_bInitialising = false;
        }

        public static void Shutdown()
        {

        }

        /// <summary>
        /// return Whether path of file exists but you don't have enough privilidges to access it, or whether it does not exist at all.
        /// </summary>
        /// <param name="hAbsolutePath">Base Path of file.</param>
        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean HasDiscoveryAccess(String hAbsolutePath)
        {
            try
            {
                // Constructing FileInfo checks only the path's form and the right to query it. The
                // file need not exist, so a missing file still gives true.
                FileInfo hInfo = new System.IO.FileInfo(hAbsolutePath);
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception hEX)
            {
                if (hEX is IDisposable)
                {
                    ((IDisposable)hEX).Dispose();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Convert relative path to safe path for reading.
        /// </summary>
        /// <param name="hRelPath">Relative path of file.</param>
        /// <returns>Safe path.</returns>
        public static String ToSafePathRead(String hRelPath)
        {
            // Search order is the initial directory, the current directory, the application base
            // directory, then the path as given; the first existing file wins. The hash lookup
            // always uses the relative path.
            String szFile = Path.Combine( s_hInitialDirectory, hRelPath ); // Check the directory we were in initially.
            String szFile2 = Path.Combine(Environment.CurrentDirectory, hRelPath);      // Then the current directory.
            String szFile3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, hRelPath);  // Finally the application's base directory.

            if (File.Exists(szFile))
            {
                ProcessHash(hRelPath, szFile);

                return szFile;
            }
            if (File.Exists(szFile2))
            {
                ProcessHash(hRelPath, szFile2);

                return szFile2;
            }
            if (File.Exists(szFile3))
            {
                ProcessHash(hRelPath, szFile3);

                return szFile3;
            }
            // The path is returned unchanged whether or not it exists. A missing file counts as an
            // error only during initialisation.
            if (File.Exists(hRelPath))
            {
                ProcessHash(hRelPath, hRelPath);
            }
            else if (s_bInitialising)
            {
                s_bInitialChecksumError = true;
            }

            return hRelPath;
        }

        /// <summary>
        /// Convert relative path to safe path for reading.
        /// </summary>
        /// <param name="hRelPath">Relative path of file.</param>
        /// <returns>Safe path.</returns>
        public static String ToSafePathReadNoExistOK(String hRelPath)
        {
            // Same search as ToSafePathRead, but a missing file never sets the checksum error.
            String szFile = Path.Combine( s_hInitialDirectory, hRelPath ); // Check the directory we were in initially.
            String szFile2 = Path.Combine(Environment.CurrentDirectory, hRelPath);      // Then the current directory.
            String szFile3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, hRelPath);  // Finally the application's base directory.

            if (File.Exists(szFile))
            {
                ProcessHash(hRelPath, szFile);

                return szFile;
            }
            if (File.Exists(szFile2))
            {
                ProcessHash(hRelPath, szFile2);

                return szFile2;
            }
            if (File.Exists(szFile3))
            {
                ProcessHash(hRelPath, szFile3);

                return szFile3;
            }
            if (File.Exists(hRelPath))
            {
                ProcessHash(hRelPath, hRelPath);
            }

            return hRelPath;
        }

        public static String GetProfileFileName()
        {
            String szFolder = GetProfileFolder();
            String szFile = Path.Combine(szFolder, "Profile.tpf");

            return szFile;
        }

        public static String GetProfileFolder()
        {
            String szFolder = GetUserApplicationDir();

            return szFolder;
        }

        /// <summary>
        /// return Folder that we will store semi-permanent application attributes in (scores, plyaer info etc).
        /// </summary>
        /// <returns>The folder path.</returns>
        public static String GetUserApplicationDir()
        {
            String szFolder = Application.UserAppDataPath;

            return szFolder;
        }

        /// <summary>
        /// return Folder that we will store 'normal' dcouments in (wallpapers, bitmaps etc).
        /// </summary>
        /// <returns>The folder path.</returns>
        public static String GetUserSaveDir()
        {
            // Documents folder, then company, product and version, so each product version gets
            // its own save folder.
            String szFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), Application.CompanyName);
            String szFolder2 = Path.Combine(szFolder, Application.ProductName);
            String szFolder3 = Path.Combine(szFolder2, Application.ProductVersion);

            return szFolder3;
        }

        /// <summary>
        /// return Path to help file.
        /// </summary>
        /// <returns>The help file.</returns>
        public static String GetHelpPath()
        {
            // Same directory order as ToSafePathRead. When none exists, a path relative to the
            // current directory is returned.
            String szPath = Path.Combine(s_hInitialDirectory, "Help_US\\TLSBrainTraining.chm");
            String szPath2 = Path.Combine(Environment.CurrentDirectory, "Help_US\\TLSBrainTraining.chm");
            String szPath3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help_US\\TLSBrainTraining.chm");

            if (File.Exists(szPath))
            {
                return szPath;
            }
            else if (File.Exists(szPath2))
            {
                return szPath2;
            }
            else if (File.Exists(szPath3))
            {
                return szPath3;
            }
            else
            {
                String szPath4 = Path.Combine(".", "Help_US\\TLSBrainTraining.chm");

                File.Exists(szPath4);

                return szPath4;
            }
        }

        /// <summary>
        /// Take a standard relative path and prepend 'data' so it points to the actual directory where our data is stored.
        /// </summary>
        /// <param name="hInput">Input.</param>
        /// <returns>Output.</returns>
        public static String AppendDataPath(String hInput)
        {
            // Always rooted at the application base directory, whatever the current directory is.
            // Backslashes become the platform separator, so "Maps\\A.dat" becomes
            // BaseDirectory/Data_US/Maps/A.dat.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data_US", hInput.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Process SHA-256 Hash Checksum and determine if checksum is valid.
        /// </summary>
        /// <param name="hRelPath">Relative path of file.</param>
        /// <param name="hTruePath">True path of file.</param>
        public static void ProcessHash(String hRelPath, String hTruePath)
        {
            // Files not listed in DataFiles.tcs are never hashed. During initialisation an
            // unlisted path counts as an error.
            Int32 iIndex = s_hlxFoundList.IndexOf(hRelPath);

            if (iIndex == -1)
            {
                if (s_bInitialising)
                {
                    s_bInitialChecksumError = true;
                    return;
                }

                return;
            }

            // OK, we have found this file.
            // Don't keep checking it.
            if (s_hlxFoundThisTimeList.IndexOf(hRelPath) == -1)
            {
                Byte[] auListedHash = s_hlxHashList[iIndex];

                Byte[] auEvaluatedHash = null;

                // The whole file is read into memory to hash it.
                Byte[] auFileContents = System.IO.File.ReadAllBytes(hTruePath);

                SHA256Managed hHasher = new SHA256Managed();

                auEvaluatedHash = hHasher.ComputeHash(auFileContents);

                Boolean bOK = true;

                // Compares the listed hash byte by byte against the 32-byte SHA-256 result.
                for ( Int32 iCmpIndex = 0; iCmpIndex < auEvaluatedHash.Length; iCmpIndex++ )
                {
                    if( auListedHash[ iCmpIndex ] != auEvaluatedHash[ iCmpIndex ] )
                    {
                        bOK = false;
                        break;
                    }
                }

                // After initialisation a mismatch is ignored, and the file is still marked as
                // checked.
                if (!bOK)
                {
                    if (s_bInitialising)
                    {
                        s_bInitialChecksumError = true;               
                    }
                }

                // Recorded whether or not it matched, so later calls never hash it again.
                s_hlxFoundThisTimeList.Add(hRelPath);
            }
        }

        /// <summary>
        /// Rotating XOR: each byte is XORed in, then the 32-bit value is rotated left one bit.
        /// Bytes 0x01, 0x01 give 0x01 -&gt; 0x02, then 0x03 -&gt; 0x06.
        /// </summary>
        public static UInt32 CalculateChecksum(Byte[] hauBuffer)
        {
            UInt32 uRet = 0;

            for (Int32 iIndex = 0; iIndex < hauBuffer.Length; iIndex++)
            {
                uRet = uRet ^ hauBuffer[iIndex];
                uRet = (uRet << 1) | (uRet >> 31);
            }

            return uRet;
        }

        /// <summary>
        /// Update the database of data files and their checksums.
        /// </summary>
        public static void UpdateHashes()
        {
            // FileMode.Create truncates any existing list. The layout mirrors what Initialise
            // reads, and the entries are whatever the hash and path lists hold now.
            BinaryWriter hWriter = new BinaryWriter(File.Open(Tiger_IO.AppendDataPath("DataFiles.tcs"), FileMode.Create), Encoding.Unicode);

            Int32 iNumHashes;
            Int32 iIndex;
            Int32 iBytes;

            // Write header text out.
            String szHeader = "TIGER_BRAIN_TRAINER_FILE";
           
            hWriter.Write(szHeader);

            Int32 iVersion = 0; // Always this version.

            hWriter.Write(iVersion);

            iNumHashes = s_hlxHashList.Count;
            hWriter.Write(iNumHashes);

            for (iIndex = 0; iIndex < iNumHashes; iIndex++)
            {
                iBytes = s_hlxHashList[iIndex].Length;
                hWriter.Write(iBytes);
                hWriter.Write(s_hlxHashList[iIndex]);
                hWriter.Write(s_hlxFoundList[iIndex]);
            }

            hWriter.Close();
        }

        /// <summary>
        /// Whether there was a checksum error during construction (indicates user has maybe fiddled with our data).
        /// </summary>
        /// <returns>True if failed; False otherwise.</returns>
        public static Boolean InitialChecksumError
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return s_bInitialChecksumError;
            }
        }

    }
}
