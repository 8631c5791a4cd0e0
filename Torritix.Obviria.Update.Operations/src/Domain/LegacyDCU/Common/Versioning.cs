using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    /// <summary>
    /// Provides methods for version comparison of system with its base version.
    /// </summary>
    public static class Versioning
    {
        /// <summary>
        /// Compares equality of given two versions
        /// </summary>
        /// <param name="baseVersion"></param>
        /// <param name="compareVersion"></param>
        /// <returns>Returns whether the versions are equal or not</returns>
        public static VersionCompareResult VersionCompare(string baseVersion, string compareVersion)
        {
            // A positive result means the base is the newer version. For example, "1.10" against
            // "1.9" gives VersionGreater.
            var verCompareInt = VersionStringCompareTo(baseVersion, compareVersion);
            if (verCompareInt > 0)
            {
                return VersionCompareResult.VersionGreater;
            }
            if (verCompareInt < 0)
            {
                return VersionCompareResult.VersionLesser;
            }
            return VersionCompareResult.VersionEqual;
        }

        /// <summary>
        /// Compares given two version strings to determine which is greater.
        /// </summary>
        /// <param name="strBaseVersion">First string representing a version; will be used as the "base" for comparison</param>
        /// <param name="strComparisonVersion">Second string representing a version</param>
        /// <returns>The result is "-1" if the base object is "lower" than the object passed in as a parameter, "0" if they are equal and a "1" if the base is "greater" than the version being compared to</returns>
        private static int VersionStringCompareTo(String strBaseVersion, String strComparisonVersion)
        {

            // Dots and hyphens both split segments, so "1.2-3" and "1.2.3" compare equal.
            char[] charSeparators = new char[] { '.', '-' };

            // Split the version strings into an array of strings
            var arrVers = strBaseVersion.Split(charSeparators);
            // A null argument throws here; an empty string gives one empty segment, which is later
            // padded to "0".
            var arrCompVers = strComparisonVersion.Split(charSeparators);

            // Which is longer?  We don't want to go out of bounds
            var longerLength = Math.Max(arrVers.Length, arrCompVers.Length);

            //  Initalize the function result with a default
            var compResult = 0;

            var actuallCompareBaseVersion = new List<string>();
            var actuallCompareVersion = new List<string>();
            var baseVersionString = string.Empty;
            var comparisonVersionString = string.Empty;

            //  Loop over the longer array of values and compare the side by side version values
            //  as soon as there's any difference, return 1 of 2 values(1/-1) depending on which object has the higher value.
            for (var i = 0; i < longerLength; i++)
            {
                // A side with fewer segments counts as zero in the missing places, so "1.2" equals
                // "1.2.0".
                var leftSide = "0";
                var rightSide = "0";

                if (arrVers.Length > i)
                    leftSide = arrVers[i];

                if (arrCompVers.Length > i)
                    rightSide = arrCompVers[i];

                // Left-padding with zeros makes the ordinal string compare behave like a numeric
                // compare. For example, "9" against "10" becomes "09" against "10", which gives
                // -1.
                var maxLength = Math.Max(leftSide.Length, rightSide.Length);
                if (leftSide.Length < maxLength)
                    leftSide = leftSide.PadLeft(maxLength, '0');

                if (rightSide.Length < maxLength)
                    rightSide = rightSide.PadLeft(maxLength, '0');

                // Every non-digit character turns into '0' after padding. Letters therefore carry
                // no weight, so "1a" against "10" compares equal.
                leftSide = Regex.Replace(leftSide, "[^0-9]", "0", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                rightSide = Regex.Replace(rightSide, "[^0-9]", "0", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

                actuallCompareBaseVersion.Add(leftSide);
                actuallCompareVersion.Add(rightSide);
                // These joined strings only feed the trace messages and hold the segments compared
                // so far.
                baseVersionString = string.Join(".", actuallCompareBaseVersion);
                comparisonVersionString = string.Join(".", actuallCompareVersion);
                // Segments are compared left to right, and the first one that differs decides the
                // result.
                compResult = leftSide.CompareTo(rightSide);
                if (compResult != 0)
                    break;
            }

            // CompareTo can return any magnitude, so the result is normalized to -1 or 1 for
            // callers.
            if (compResult < 0)
            {
                Trace.WriteLine(string.Format("Base Version is lesser than the Comparison version. BaseVersion: {0} ; ComparisonVersion: {1} ; Result: {2}",
                                      baseVersionString, comparisonVersionString, compResult.ToString()));
                return -1;
            }

            if (compResult > 0)
            {
                Trace.WriteLine(string.Format("Base Version is greater than the Comparison version. BaseVersion: {0} ; ComparisonVersion: {1} ; Result: {2}",
                                  baseVersionString, comparisonVersionString, compResult.ToString()));
                return 1;
            }

            return 0;
        }
    }
}
