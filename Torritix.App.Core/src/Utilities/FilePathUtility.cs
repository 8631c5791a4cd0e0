using System;
using System.IO;
using System.Linq;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// Checks and normalises the file and folder paths that users give.
    /// </summary>
    public static class FilePathUtility
    {
        public enum PathValidationResult
        {
            Success,
            Failure,
            InvalidPath,
            NotFound,
            InvalidExtension
        }

        public static PathValidationResult ValidateFilePath(string path, out string normalizedPath, bool ensureExists = false, params string[] requiredExtension)
        {
            PathValidationResult result = Normalize(path, out normalizedPath, null);
            if (result != PathValidationResult.Success)
            {
                return result;
            }
            string actualExtension = Path.GetExtension(normalizedPath);
            if (requiredExtension.Length > 0 && !requiredExtension.Any(extension => string.Equals(actualExtension, extension, StringComparison.OrdinalIgnoreCase)))
            {
                return PathValidationResult.InvalidExtension;
            }
            return ensureExists && !File.Exists(normalizedPath) ? PathValidationResult.NotFound : PathValidationResult.Success;
        }

        public static PathValidationResult ValidateFilePath(string path, out string normalizedPath, string extension)
        {
            return ValidateFilePath(path, out normalizedPath, false, extension);
        }

        /// <summary>
        /// A file that is to be written: its folder must exist.
        /// </summary>
        public static PathValidationResult ValidateOutputPath(string path, out string normalizedPath, string extension)
        {
            PathValidationResult result = ValidateFilePath(path, out normalizedPath, false, extension);
            return result == PathValidationResult.Success && !Directory.Exists(Path.GetDirectoryName(normalizedPath)) ? PathValidationResult.NotFound : result;
        }

        public static PathValidationResult ValidateDirectoryPath(string path, ref string normalizedPath, bool ensureExists, Action<Exception> exceptionReporter)
        {
            PathValidationResult result = Normalize(path, out string fullPath, exceptionReporter);
            if (result != PathValidationResult.Success)
            {
                return result;
            }
            if (ensureExists && !Directory.Exists(fullPath))
            {
                return PathValidationResult.NotFound;
            }
            normalizedPath = fullPath;
            return PathValidationResult.Success;
        }

        public static string GetDetailedErrorMessageForOption(PathValidationResult result, string option)
        {
            switch (result)
            {
                case PathValidationResult.NotFound: return $"The path given for '{option.TrimStart('-')}' does not exist.";
                case PathValidationResult.InvalidExtension: return $"The file given for '{option.TrimStart('-')}' has an unsupported extension.";
                default: return $"The path given for '{option.TrimStart('-')}' is invalid.";
            }
        }

        private static PathValidationResult Normalize(string path, out string normalizedPath, Action<Exception> exceptionReporter)
        {
            normalizedPath = null;
            if (string.IsNullOrWhiteSpace(path))
            {
                return PathValidationResult.InvalidPath;
            }
            try
            {
                normalizedPath = Path.GetFullPath(path.Trim().Trim('"'));
                return PathValidationResult.Success;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException || exception is PathTooLongException || exception is System.Security.SecurityException)
            {
                exceptionReporter?.Invoke(exception);
                return PathValidationResult.InvalidPath;
            }
        }
    }
}
