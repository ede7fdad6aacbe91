// The players' profiles, loaded from and saved to Profile.tpf (Tiger_IO.GetProfileFileName), with the
// current profile and the N-Puzzle picture counter that goes on across starts.
using System;
using System.Collections.Generic;
using System.IO;

namespace BrainTrainer
{
    /// <summary>
    /// Holds all profiles in static fields; Initialise must run first, since until then the list is
    /// null and GetCurrentProfile returns null.
    /// </summary>
    static class Tiger_Profile_System
    {
        // The number of N-Puzzle pictures (Tiger_Graphics.GetSquareImage)
        const int c_iNumJigsawPictures = 25;

        static List<Tiger_Profile> s_hlxProfiles = null;
        static int s_iCurrentProfile = 0;
        /// <summary>
        /// Index of the next N-Puzzle picture, saved with the profiles so the sequence carries on
        /// across starts.
        /// </summary>
        static int s_iJigsawNumber = 0;

        public static void Initialise()
        {
            s_hlxProfiles = new List<Tiger_Profile>();
            s_iCurrentProfile = 0;
            s_iJigsawNumber = 0;

            // LoadProfiles appends to the list just created and can fail after adding some
            // profiles or setting the counters, so the fallback builds everything again.
            if (!LoadProfiles(Tiger_IO.GetProfileFileName()))
            {
                // Nothing creates or picks a profile, so there is one and it is current
                s_hlxProfiles = new List<Tiger_Profile>();
                s_hlxProfiles.Add(new Tiger_Profile());
                s_iCurrentProfile = 0;
                s_iJigsawNumber = 0;
            }
        }

        public static void SaveProfiles()
        {
            // Called after each game inside the game system's lock: a failed write is reported, not thrown
            try
            {
                // FileMode.Create empties an existing file first; a write that fails partway
                // leaves a short file, which LoadProfiles then rejects, leading Initialise to
                // start with one new profile.
                using (BinaryWriter hWriter = new BinaryWriter(File.Open(Tiger_IO.GetProfileFileName(), FileMode.Create, FileAccess.Write)))
                {
                    int iVersion = 0;
                    hWriter.Write(iVersion);

                    // Layout: version, profile count, each profile, current index, picture number,
                    // end marker; LoadProfiles reads them in the same order.
                    hWriter.Write(s_hlxProfiles.Count);
                    for (int i = 0; i < s_hlxProfiles.Count; ++i)
                    {
                        if (!s_hlxProfiles[i].SaveToStream(hWriter))
                        {
                            // Turns a profile's false into an exception so the single catch below
                            // reports it.
                            throw new Tiger_Generic_Exception("Could not save profile");
                        }
                    }
                    hWriter.Write(s_iCurrentProfile);
                    hWriter.Write(s_iJigsawNumber);

                    int iEndMarker = 1349940294;
                    hWriter.Write(iEndMarker);
                }
            }
            catch (Exception hException)
            {
                Tiger_Error_Handler.HandleException(hException);
            }
        }

        public static Tiger_Profile GetCurrentProfile()
        {
            // Returns null before Initialise or when the index does not name a profile, for
            // example index 2 with two profiles.
            if (s_hlxProfiles == null || s_iCurrentProfile < 0 || s_iCurrentProfile >= s_hlxProfiles.Count)
            {
                return null;
            }
            return s_hlxProfiles[s_iCurrentProfile];
        }

        public static int GetAndAdvanceJigsawNumber()
        {
            int iNumber = s_iJigsawNumber;
            // Wraps at 25: a stored 24 returns 24 and leaves 0 for the next call.
            s_iJigsawNumber = (s_iJigsawNumber + 1) % c_iNumJigsawPictures;
            return iNumber;
        }

        // false when the file is absent or unreadable
        static bool LoadProfiles(string szFile)
        {
            // A missing file returns false before any read is tried.
            if (!File.Exists(szFile))
            {
                return false;
            }

            try
            {
                using (BinaryReader hReader = new BinaryReader(File.Open(szFile, FileMode.Open, FileAccess.Read)))
                {
                    int iVersion = hReader.ReadInt32();
                    if (iVersion != 0)
                    {
                        return false;
                    }

                    int iNumProfiles = hReader.ReadInt32();
                    // The count comes from the file; zero or a negative count adds no profiles,
                    // and the final check then fails.
                    for (int i = 0; i < iNumProfiles; ++i)
                    {
                        Tiger_Profile hProfile = new Tiger_Profile();
                        if (!hProfile.LoadFromStream(hReader))
                        {
                            return false;
                        }
                        s_hlxProfiles.Add(hProfile);
                    }
                    s_iCurrentProfile = hReader.ReadInt32();
                    s_iJigsawNumber = hReader.ReadInt32();

                    int iEndMarker = hReader.ReadInt32();
                    if (iEndMarker != 1349940294)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Rejects a file whose stored current index does not fall within the profiles loaded.
            return GetCurrentProfile() != null;
        }
    }
}
