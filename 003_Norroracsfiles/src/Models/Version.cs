/*
 * Parses a dot-separated version string into three integers and compares versions part by part.
 */
using System;

namespace NorroRa.Models
{
    public class Version
    {
        /// <summary>
        /// -1 marks a part that was not parsed.
        /// </summary>
        public int Major = -1;
        public int Minor = -1;
        public int Build = -1;

        public Version(string version)
        {
            ParseVersion(version);
        }

        private void ParseVersion(string version)
        {
            var parts = version.Split('.');

            // Fewer than three parts leaves all fields at -1, and parts after the third are
            // ignored. Each part parses on its own, so "1.x.3" gives 1.-1.3.
            if (parts.Length >= 3)
            {
                if (int.TryParse(parts[0], out int major))
                {
                    Major = major;
                }

                if (int.TryParse(parts[1], out int minor))
                {
                    Minor = minor;
                }

                if (int.TryParse(parts[2], out int build))
                {
                    Build = build;
                }
            }
        }

        public override string ToString()
        {
            return Major.ToString() + "." + Minor.ToString() + "." + Build.ToString();
        }

        /// <summary>
        /// Compares major, then minor, then build; equal versions give false. For example, 2.0.0 is
        /// newer than 1.9.9, but 1.2.3 is not newer than 1.2.3.
        /// </summary>
        public bool IsNewerThan(Version other)
        {
            if (Major > other.Major)
            {
                return true;
            }

            if (Major == other.Major)
            {
                if (Minor > other.Minor)
                {
                    return true;
                }
            }

            if (Major == other.Major)
            {
                if (Minor == other.Minor)
                {
                    if (Build > other.Build)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
