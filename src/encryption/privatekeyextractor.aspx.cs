/*
 * Imports a PFX file into the current user's personal certificate store on every page load. It
 * calls native CryptoAPI functions through P/Invoke: open the store, import without showing the
 * wizard, and mark the private key exportable. The password comes from the PfxPassword app
 * setting. If the import fails, the Win32 error code is written to the response, and the store
 * handle is closed either way.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Web.Configuration;

namespace encryption

{
    public partial class privatekeyextractor :System.Web.UI.Page
    {
        /// <summary>
        /// Win32 constants for CertOpenStore: this one selects the system-store provider, and the
        /// next two pick the user or machine location.
        /// </summary>
        private static int CERT_STORE_PROV_SYSTEM = 10;
        private static int CERT_SYSTEM_STORE_CURRENT_USER = 65536;
        private static int CERT_SYSTEM_STORE_LOCAL_MACHINE = 131072;

        /// <summary>
        /// The managed layout must match the native CRYPTUI_WIZ_IMPORT_SRC_INFO field by field,
        /// because it is passed by reference to CryptUIWizImport.
        /// </summary>
        public struct CRYPTUI_WIZ_IMPORT_SRC_INFO
        {
            public int dwSize;
            public int dwSubjectChoice;

            /// <summary>
            /// Marshalled as a pointer to a null-terminated UTF-16 string, the wide form the native
            /// struct uses.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszFileName;
            public int dwFlags;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszPassword;
        }

        /// <summary>
        /// Import flag values; CRYPT_USER_PROTECTED is declared but only CRYPT_EXPORTABLE is set
        /// below.
        /// </summary>
        public const int CRYPTUI_WIZ_IMPORT_SUBJECT_FILE = 1;
        public const int CRYPT_EXPORTABLE = 1;
        public const int CRYPT_USER_PROTECTED = 2;
        public const int CRYPTUI_WIZ_NO_UI = 1;

        /// <summary>
        /// SetLastError = true makes Marshal.GetLastWin32Error return the error from this call.
        /// </summary>
        [DllImport("CryptUI.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CryptUIWizImport(int dwFlags, IntPtr hwndParent,
        IntPtr pwszWizardTitle, ref CRYPTUI_WIZ_IMPORT_SRC_INFO pImportSrc,
        IntPtr hDestCertStore);

        [DllImport("CRYPT32.DLL", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CertOpenStore(int storeProvider,
        int encodingType, IntPtr hcryptProv, int flags, String pvPara);

        [DllImport("CRYPT32.DLL", SetLastError = true)]
        public static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);

        protected void Page_Load(object sender, EventArgs e)
        {

            // Opens the current user's "MY" (personal) system store; the handle is IntPtr.Zero if
            // the open fails.
            IntPtr pCertStore = CertOpenStore(CERT_STORE_PROV_SYSTEM, 0,
    IntPtr.Zero, CERT_SYSTEM_STORE_CURRENT_USER, "MY");

            // Import the PFX file.
            CRYPTUI_WIZ_IMPORT_SRC_INFO certImportInfo = new
            CRYPTUI_WIZ_IMPORT_SRC_INFO();
            // The native function checks dwSize, so it is set from the marshalled size of the
            // struct.
            certImportInfo.dwSize = Marshal.SizeOf(certImportInfo);
            certImportInfo.dwSubjectChoice = CRYPTUI_WIZ_IMPORT_SUBJECT_FILE;
            string path = "D:\\\\devuserdesk\\\\JOHN DOE -encry.pfx";
            certImportInfo.pwszFileName = path;
            certImportInfo.pwszPassword = WebConfigurationManager.AppSettings["PfxPassword"];
            // Marks the imported private key as exportable.
            certImportInfo.dwFlags = CRYPT_EXPORTABLE;

            // The no-UI flag with null parent window and null title runs the import silently;
            // success returns true.
            if (!CryptUIWizImport(CRYPTUI_WIZ_NO_UI,
            IntPtr.Zero, IntPtr.Zero, ref certImportInfo, pCertStore))
            {
                // Appends the last Win32 error to the page output.
                Response.Write("CryptUIWizImport error " +
                Marshal.GetLastWin32Error());
                // Sets the process exit code rather than failing the request, so the page still
                // renders.
                Environment.ExitCode = -1;
            }
            // Runs on both the success and failure paths, releasing the handle from CertOpenStore.
            CertCloseStore(pCertStore, 0);
        }
    }
}
