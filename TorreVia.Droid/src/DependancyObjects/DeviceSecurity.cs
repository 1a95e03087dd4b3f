/*
 * Checks whether the Android device looks rooted or hooked and registers the check with
 * DependencyService. The check first looks for an su binary in fixed directories, then in each
 * PATH entry. It then scans running process names, and last the installed package names, returning
 * true at the first hit. An exception from any step is logged and reported as not compromised.
 */
using Android.App;
using Android.Content.PM;
using TorreVia.Common.DependancyService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MobileControls.Common.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.DeviceSecurity))]
namespace TorreVia.Droid.DependancyObjects
{
    public class DeviceSecurity : IDeviceSecurity
    {
        /// <summary>
        /// Any exception from the checks ends as false, so a check that cannot run reads the same
        /// as a clean result.
        /// </summary>
        public bool HasDeviceBeenCompromised()
        {
            try
            {
                bool status = DoRootFilesExist();
                Logger.LogEvent($"Application Rooted: {status}", nameof(HasDeviceBeenCompromised), typeof(DeviceSecurity).ToString());
                return status;
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Error checking if device is rooted: " + ex.Message, nameof(HasDeviceBeenCompromised), typeof(DeviceSecurity).ToString());
                return false;
            }
        }


        /// <summary>
        /// Looks only for exact matches of two package names among installed applications; a
        /// renamed package is not caught.
        /// </summary>
        static bool IsHooked()
        {
            var pm = MainActivity.Instance.PackageManager;
            var packages = pm.GetInstalledApplications(PackageInfoFlags.MetaData);
            foreach (var package in packages)
            {
                if (package.PackageName == "de.robv.android.xposed.installer")
                    return true;
                if (package.PackageName == "com.saurik.substrate")
                    return true;
            }

            return false;
        }


        private static bool DoRootFilesExist()
        {
            // Each entry is combined with "su", e.g. "/system/xbin" becomes "/system/xbin/su".
            var binPaths = new List<string>()
            {
                    "/sbin",
                    "/system/bin",
                    "/system/xbin",
                    "/data/local/xbin",
                    "/data/local/bin",
                    "/system/sd/xbin",
                    "/system/bin/failsafe",
                    "/data/local",
            };



            foreach (var path in binPaths)
            {
                var root = Path.Combine(path, "su");
                if (File.Exists(root))
                    return true;
            }


            // If PATH is unset, GetEnvironmentVariable returns null and Split throws, which
            // HasDeviceBeenCompromised turns into false. An empty entry makes Path.Combine yield
            // plain "su", which is resolved against the current directory.
            var env_var = System.Environment.GetEnvironmentVariable("PATH");
            string[] paths = env_var.Split(':');
            foreach (var path in paths)
            {
                var root = Path.Combine(path, "su");
                if (File.Exists(root))
                    return true;
            }

            // Substring, case-sensitive match on process names, so "supersu" also matches any
            // longer name that contains it.
            foreach (var p in Android.App.ActivityManager.FromContext(MainActivity.Instance).RunningAppProcesses)
            {
                if (p.ProcessName.Contains("supersu"))
                    return true;
                if (p.ProcessName.Contains("superuser"))
                    return true;
            }

            if (IsHooked())
                return true;


            return false;
        }
    }
}
