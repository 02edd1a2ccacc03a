/*
 * Parses a profile name, a prefix followed by a height and a width joined by "*" or "X", into
 * numbers, and rebuilds profile names after a size change. The constructor parses first, which
 * sets Prefix, Separator, IsCircular, IsValid and the original dimensions. It then places the four
 * corners of the height-by-width rectangle in the part's local YZ plane and transforms them to
 * global coordinates. The handle-drag overload of GetNewProfile always measures from the original
 * size, while the other two overloads add to NewHeight and NewWidth, so repeated calls build on
 * earlier ones.
 */
using System;
using System.Globalization;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;
using CoordinateSystem = Tekla.BIM.Geometry.CoordinateSystem3;

namespace QuavoVan.Common.ProfileEditing
{
    public class ProfileInformation
    {
        /// <summary>
        /// Corner index order in local (y, z) is 0 (-h/2, -w/2), 1 (+h/2, -w/2), 2 (+h/2, +w/2), 3
        /// (-h/2, +w/2), with x always 0; the global array holds the same points transformed by the
        /// part coordinate system.
        /// </summary>
        private readonly Vector3[] globalCorners;
        private readonly Vector3[] localCorners;
        private readonly double originalHeight;
        private readonly double originalWidth;
        private readonly CoordinateSystem partCoordinateSystem;

        public ProfileInformation(string profileString, CoordinateSystem partCoordinateSystem)
        {
            IsValid = false;
            this.partCoordinateSystem = partCoordinateSystem;
            Prefix = string.Empty;
            IsCircular = false;
            // Must run before the corners are built, since they come from the parsed height and
            // width; when parsing fails both stay 0 and all four corners collapse onto the local
            // origin.
            GetProfileDimensions(profileString, out originalHeight, out originalWidth);
            
            localCorners = new Vector3[4];
            localCorners[2] = new Vector3(0, OriginalHeight/2, OriginalWidth/2);
            localCorners[3] = new Vector3(0, -OriginalHeight/2, OriginalWidth/2);
            localCorners[0] = new Vector3(0, -OriginalHeight/2, -OriginalWidth/2);
            localCorners[1] = new Vector3(0, OriginalHeight/2, -OriginalWidth/2);

            globalCorners = new Vector3[4];
            globalCorners[0] = localCorners[0].ToGlobal(this.partCoordinateSystem);
            globalCorners[1] = localCorners[1].ToGlobal(this.partCoordinateSystem);
            globalCorners[2] = localCorners[2].ToGlobal(this.partCoordinateSystem);
            globalCorners[3] = localCorners[3].ToGlobal(this.partCoordinateSystem);

            // These are the running totals that the two cumulative GetNewProfile overloads add to.
            NewHeight = originalHeight;
            NewWidth = originalWidth;
        }   

        public bool IsValid { get; private set; }

        public double NewHeight { get; private set; }
        public double NewWidth { get; private set; }

        /// <summary>
        /// The part's local X axis, perpendicular to the plane that holds the corners.
        /// </summary>
        public UnitVector3 Normal
        {
            get { return partCoordinateSystem.UnitX; }
        }

        public Vector3[] OriginalGlobalCorners
        {
            get { return globalCorners; }
        }

        public double OriginalHeight
        {
            get { return originalHeight; }
        }

        public Vector3[] OriginalLocalCorners
        {
            get { return localCorners; }
        }

        public double OriginalWidth
        {
            get { return originalWidth; }
        }

        /// <summary>
        /// For a CHS name the parser stores the second number here, and the diameter overload
        /// writes it back into the new name.
        /// </summary>
        public double OriginalThickness { get; set; }

        public string Prefix { get; private set; }
        
        public string Separator { get; private set; }

        public bool IsCircular { get; private set; }

        /// <summary>
        /// Builds the name from the original size plus the handle drag. If a dimension would go
        /// down to zero or below, it keeps its original value and its reported change is zeroed.
        /// </summary>
        public string GetNewProfile(Vector3 handleStart, Vector3 handleEnd, int handleNumber,
            UnitVector3 profileDirY, UnitVector3 profileDirZ, out double heightChange, out double widthChange)
        {
            GetHeightAndWidthToAdd(handleStart, handleEnd, handleNumber, profileDirY, profileDirZ, out heightChange,
                out widthChange);

            // Example: original width 100 and a width change of -150 give -50, so the width stays
            // 100 and widthChange is reported as 0. Both zero and negative results are rejected
            // here.
            var newProfileWidth = originalWidth + widthChange;
            if (newProfileWidth <= 0)
            {
                newProfileWidth = originalWidth;
                widthChange = 0.0;
            }
            var newProfileHeight = originalHeight + heightChange;
            if (newProfileHeight <= 0)
            {
                newProfileHeight = originalHeight;
                heightChange = 0.0;
            }

            // The name reuses whichever separator was found when parsing; prefix "PL", height 200,
            // separator "*" and width 100 yield "PL200.00*100.00".
            return Prefix + newProfileHeight.ToString("0.00", CultureInfo.InvariantCulture) + Separator +
                newProfileWidth.ToString("0.00", CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Adds to the current NewHeight and NewWidth rather than the original size, so calls
        /// accumulate; a result below zero leaves that dimension unchanged, but exactly zero is
        /// accepted.
        /// </summary>
        public string GetNewProfile(double heightChange, double widthChange)
        {
            var newProfileWidth = NewWidth + widthChange;
            NewWidth = newProfileWidth < 0 ? NewWidth : newProfileWidth;
            var newProfileHeight = NewHeight + heightChange;
            NewHeight = newProfileHeight < 0 ? NewHeight : newProfileHeight;

            return Prefix + NewHeight.ToString("0.00", CultureInfo.InvariantCulture) + Separator +
                   NewWidth.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public string GetNewProfile(double profileDiameter)
        {
            // A negative diameter leaves both dimensions unchanged; otherwise height and width
            // both become the diameter.
            NewWidth = profileDiameter < 0 ? NewWidth : profileDiameter;
            NewHeight = profileDiameter < 0 ? NewHeight : profileDiameter;

            // Only the exact, case-sensitive prefix "CHS" gets a second number, the stored wall
            // thickness; "D" and "ROD" produce a single-number name.
            if (Prefix.Equals("CHS"))
                return Prefix + NewHeight.ToString("0.00", CultureInfo.InvariantCulture) + Separator + OriginalThickness.ToString("0.00", CultureInfo.InvariantCulture);

            return Prefix + NewHeight.ToString("0.00", CultureInfo.InvariantCulture);
        }
        
        private static void GetHeightAndWidthToAdd(Vector3 handleStart, Vector3 handleEnd, int handleNumber,
            UnitVector3 profileDirY, UnitVector3 profileDirZ, out double heightToAdd, out double widthToAdd)
        {
            // Projects the drag vector onto the profile's Y and Z directions, then flips signs per
            // handle: handles 0 and 3 invert width, handles 2 and 3 invert height. Example: Y
            // component 10 and Z component -5 on handle 3 give heightToAdd -10 and widthToAdd 5;
            // on handle 1 neither sign changes.
            var startToEnd = handleEnd - handleStart;
            widthToAdd = startToEnd.Dot(profileDirZ);
            heightToAdd = startToEnd.Dot(profileDirY);

            if (handleNumber == 0 || handleNumber == 3)
                widthToAdd *= -1;

            if (handleNumber == 2 || handleNumber == 3)
                heightToAdd *= -1;
        }

        private static bool IsProfileCircular(string prefix)
        {
            return new[] {"D", "ROD", "CHS"}.Any(profile => prefix.Equals(profile));
        }

        private void GetProfileDimensions(string profileString, out double height, out double width)
        {
            height = 0;
            width = 0;
            // IsValid becomes true only after both numbers parse; any early return, or an
            // exception such as one from a null name, leaves height and width at 0.
            IsValid = false;

            try
            {
                var profileStringWithoutPrefix = GetProfileStringWithoutPrefix(profileString);
                var positionOfSeparator = GetPositionOfSeparator(profileStringWithoutPrefix);

                // With no separator the position is -1, so the width text is the whole remainder
                // and the height text below equals it, making "D20" parse as 20 by 20.
                var widthString = profileStringWithoutPrefix.Substring(positionOfSeparator + 1);

                // A second separator, as in "10*20*5", leaves the profile invalid; the
                // case-insensitive search also counts a lowercase "x".
                if (!string.IsNullOrEmpty(Separator) &&
                    widthString.IndexOf(Separator, StringComparison.OrdinalIgnoreCase) >= 0)
                    return;

                var heightString = positionOfSeparator < 0
                    ? widthString
                    : profileStringWithoutPrefix.Substring(0, positionOfSeparator);

                double parsedHeight;
                if (!double.TryParse(heightString, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedHeight))
                    return;

                double parsedWidth;
                if (!double.TryParse(widthString, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedWidth))
                    return;

                height = parsedHeight;
                width = parsedWidth;

                // For CHS the second number is thickness: "CHS100*5" sets OriginalThickness to 5
                // and both dimensions to 100.
                if (Prefix.Equals("CHS"))
                {
                    OriginalThickness = width;
                    width = height;
                }

                IsValid = true;
            }
            catch (Exception)
            {
                IsValid = false;
            }
        }

        private string GetProfileStringWithoutPrefix(string profileString)
        {
            var profileStringWithoutPrefix = profileString;

            var digits = new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

            // The prefix is everything before the first digit, but only when that digit is not at
            // the start; a name that starts with a digit or has no digit keeps Prefix empty and
            // IsCircular false.
            var positionOfFirstDigit = profileString.IndexOfAny(digits);
            if (positionOfFirstDigit > 0)
            {
                Prefix = profileString.Substring(0, positionOfFirstDigit);
                IsCircular = IsProfileCircular(Prefix);
                profileStringWithoutPrefix = profileString.Substring(positionOfFirstDigit);
            }

            return profileStringWithoutPrefix;
        }

        private int GetPositionOfSeparator(string profileStringWithoutPrefix)
        {
            int positionOfSeparator;

            Separator = string.Empty;

            // "*" takes priority. A match at index 0 does not count, so the search falls through
            // to "X", which also matches "x". An "X" at index 0 returns 0 with Separator empty,
            // which gives an empty height text and a failed parse.
            positionOfSeparator = profileStringWithoutPrefix.IndexOf("*", StringComparison.OrdinalIgnoreCase);

            if (positionOfSeparator > 0)
            {
                Separator = "*";
            }
            else
            {
                positionOfSeparator = profileStringWithoutPrefix.IndexOf("X", StringComparison.OrdinalIgnoreCase);
                if (positionOfSeparator > 0)
                    Separator = "X";
            }

            return positionOfSeparator;
        }
    }
}
