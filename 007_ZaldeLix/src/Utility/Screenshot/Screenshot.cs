/*
 * Starts a screen capture to a PNG file and returns a ScreenshotFileResult that a coroutine can
 * yield on until the file has been written, since the capture request writes its file later. If
 * setting up the capture throws, either method logs the exception and returns null.
 */
using System;
using System.IO;
using UnityEngine;

namespace ZaldeLix.Utility.Screenshot
{
    public static class Screenshot
    {
        public static ScreenshotFileResult CaptureScreenshotPngFile(int superSize)
        {
            ScreenshotFileResult result;
            string tempFileName;

            try
            {
                // GetTempFileName creates an empty file at once, which is why the result waits for
                // a non-zero length rather than for the file to exist.
                tempFileName = Path.GetTempFileName();
                ScreenCapture.CaptureScreenshot(tempFileName, superSize);
                result = new ScreenshotFileResult(tempFileName);
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Could not capture screenshot: {0}", ex);
                result = null;
            }

            return result;
        }

        public static ScreenshotFileResult CaptureMobileScreenshotPngFile(string relativeFilename, int superSize)
        {
            ScreenshotFileResult result;

            try
            {
                string fullName = Path.Combine(Application.persistentDataPath, relativeFilename);

                // An old file at this path is deleted first, so the result cannot mistake a
                // previous screenshot for the new one.
                if (File.Exists(fullName))
                {
                    File.Delete(fullName);
                }

                // On mobile platforms the path is passed relative to persistentDataPath; elsewhere
                // the full path is passed. Both point to the file that fullName names.
                ScreenCapture.CaptureScreenshot(Application.isMobilePlatform ? relativeFilename : fullName);
                result = new ScreenshotFileResult(fullName);
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Could not capture screenshot: {0}", ex);
                result = null;
            }

            return result;
        }
    }
}
