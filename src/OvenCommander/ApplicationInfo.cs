/*
 * Reads version and descriptive attributes from assembly metadata for display. Every property asks
 * Assembly.GetCallingAssembly, so it reports on the assembly whose code reads the property, not
 * necessarily the one declaring this class. A missing attribute gives an empty string, except for
 * Title, which falls back to a file name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace OvenCommander
{
    public static class ApplicationInfo
    {
        /// <summary>
        /// Version taken from the calling assembly's name.
        /// </summary>
        public static Version Version
        {
            get
            {
                return Assembly.GetCallingAssembly().GetName().Version;
            }
        }
        /// <summary>
        /// Uses a non-empty AssemblyTitle when present; otherwise returns the file name without
        /// extension of the assembly containing this class, taken from its CodeBase.
        /// </summary>
        public static string Title
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title.Length > 0)
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }
        public static string ProductName
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0)
                {
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                }
                return "";
            }
        }
        public static string Description
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
                return "";
            }
        }
        public static string CopyrightHolder
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
                return "";
            }
        }
        public static string CompanyName
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;
                }
                return "";
            }
        }
    }
}
