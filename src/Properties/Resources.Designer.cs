namespace ADBulkContacts.Common.Properties {
    using ADBulkContacts.Common.Exchange;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ADBulkContacts.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string ErrorCDOEXMError => ResourceManager.GetString("ErrorCDOEXMError", resourceCulture);

        internal static string ErrorExcelDoesNotContainTables => ResourceManager.GetString("ErrorExcelDoesNotContainTables", resourceCulture);

        internal static string ErrorNotSupportedExcelFormat => ResourceManager.GetString("ErrorNotSupportedExcelFormat", resourceCulture);

        internal static string ErrorUnsupportedExchangeVersion => ResourceManager.GetString("ErrorUnsupportedExchangeVersion", resourceCulture);

        internal static string RMAuthBasic => ResourceManager.GetString("RMAuthBasic", resourceCulture);

        internal static string RMAuthCredssp => ResourceManager.GetString("RMAuthCredssp", resourceCulture);

        internal static string RMAuthDefault => ResourceManager.GetString("RMAuthDefault", resourceCulture);

        internal static string RMAuthDigest => ResourceManager.GetString("RMAuthDigest", resourceCulture);

        internal static string RMAuthKerberos => ResourceManager.GetString("RMAuthKerberos", resourceCulture);

        internal static string RMAuthNegotiate => ResourceManager.GetString("RMAuthNegotiate", resourceCulture);

        internal static string RMAuthNegotiateWithImplicitCredential => ResourceManager.GetString("RMAuthNegotiateWithImplicitCredential", resourceCulture);

        internal static string RMConnectionSuccessfull => ResourceManager.GetString("RMConnectionSuccessfull", resourceCulture);
    }
}
