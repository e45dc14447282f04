namespace SylaNix.Resources {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SylaNix.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string strConnectingText {
            get {
                return ResourceManager.GetString("strConnectingText", resourceCulture);
            }
        }
        
        public static string strErrorText {
            get {
                return ResourceManager.GetString("strErrorText", resourceCulture);
            }
        }
        
        public static string strExitText {
            get {
                return ResourceManager.GetString("strExitText", resourceCulture);
            }
        }
        
        public static string strMiddlewareUiTitle {
            get {
                return ResourceManager.GetString("strMiddlewareUiTitle", resourceCulture);
            }
        }
        
        public static string strMiddlewareUiVxHost {
            get {
                return ResourceManager.GetString("strMiddlewareUiVxHost", resourceCulture);
            }
        }
        
        public static string strMiddlewareUiVxPort {
            get {
                return ResourceManager.GetString("strMiddlewareUiVxPort", resourceCulture);
            }
        }
        
        public static string strMiddlewareUiWSPort {
            get {
                return ResourceManager.GetString("strMiddlewareUiWSPort", resourceCulture);
            }
        }
        
        public static string strOkText {
            get {
                return ResourceManager.GetString("strOkText", resourceCulture);
            }
        }
        
        public static string strPasswordText {
            get {
                return ResourceManager.GetString("strPasswordText", resourceCulture);
            }
        }
        
        public static string strPluginMainWindowTitle {
            get {
                return ResourceManager.GetString("strPluginMainWindowTitle", resourceCulture);
            }
        }
        
        public static string strPluginSettingsHost {
            get {
                return ResourceManager.GetString("strPluginSettingsHost", resourceCulture);
            }
        }
        
        public static string strPluginSettingsTitle {
            get {
                return ResourceManager.GetString("strPluginSettingsTitle", resourceCulture);
            }
        }
        
        public static string strResetText {
            get {
                return ResourceManager.GetString("strResetText", resourceCulture);
            }
        }
        
        public static string strSaveAndCloseText {
            get {
                return ResourceManager.GetString("strSaveAndCloseText", resourceCulture);
            }
        }
        
        public static string strTestConnectionText {
            get {
                return ResourceManager.GetString("strTestConnectionText", resourceCulture);
            }
        }
        
        public static string strUnauthorizedText {
            get {
                return ResourceManager.GetString("strUnauthorizedText", resourceCulture);
            }
        }
        
        public static string strUsernameText {
            get {
                return ResourceManager.GetString("strUsernameText", resourceCulture);
            }
        }
    }
}
