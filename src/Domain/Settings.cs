/*
 * Static accessors for configuration values: the ERP and views connection strings, a company code,
 * and the client PDF template folder, which is resolved under the application's base directory.
 * Each property or method reads its setting again on every call, so nothing is cached here. The
 * file also holds a settable process-wide session carrying a user id, and a null-or-zero check for
 * nullable ints.
 */
using System;
using System.IO;
using ERP.Domain.Components;

namespace ERP.Domain.DatabaseContextManager
{
    public static class ConnectionStringsManager
    {
        public static string SelectedConnectionString => AppSettings.GetValue<string>("ConnectionStrings:Erp");

        public static string SelectedViewsConnectionString => AppSettings.GetValue<string>("ConnectionStrings:Views");
    }
}

namespace ERP.Domain.Helpers
{
    public static class TrayAssemblyHelper
    {
        public static string CompanyCode => AppSettings.GetValue<string>("CompanyCode");
    }
}

namespace ERP.Domain.Utilities.MathExtensions
{
    public static class IntExtensions
    {
        /// <summary>
        /// True for null and for 0; every other value, negatives included, gives false.
        /// </summary>
        public static bool IsNullOrZero(this int? value) => value is null or 0;
    }
}

namespace ERP.Domain
{
    public static class DynaAssetsManager
    {
        /// <summary>
        /// Path.Combine returns the configured value unchanged when it is already a rooted path, so
        /// an absolute setting overrides the base directory.
        /// </summary>
        public static string GetClientPdfTemplatesPath() => Path.Combine(AppContext.BaseDirectory, AppSettings.GetValue<string>("Assets:ClientPdfTemplatesPath"));
    }

    public class Session
    {
        public int UserId { get; set; }
    }

    public static class SessionHandler
    {
        /// <summary>
        /// A static shared by the whole process, and null until something assigns it.
        /// </summary>
        public static Session CurrentSession { get; set; }
    }
}
