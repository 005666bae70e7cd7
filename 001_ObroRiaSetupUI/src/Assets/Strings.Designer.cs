namespace ObroRia.Setup.UI.Assets {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObroRia.Setup.UI.Assets.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AcceptAgreement {
            get {
                return ResourceManager.GetString("AcceptAgreement", resourceCulture);
            }
        }
        
        public static string AlreadyInstalled {
            get {
                return ResourceManager.GetString("AlreadyInstalled", resourceCulture);
            }
        }
        
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string Browse {
            get {
                return ResourceManager.GetString("Browse", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string ContactSupport {
            get {
                return ResourceManager.GetString("ContactSupport", resourceCulture);
            }
        }
        
        public static string DrowngradeTitle {
            get {
                return ResourceManager.GetString("DrowngradeTitle", resourceCulture);
            }
        }
        
        public static string Goodbye {
            get {
                return ResourceManager.GetString("Goodbye", resourceCulture);
            }
        }
        
        public static string GoodbyeClosing {
            get {
                return ResourceManager.GetString("GoodbyeClosing", resourceCulture);
            }
        }
        
        public static string IAgree {
            get {
                return ResourceManager.GetString("IAgree", resourceCulture);
            }
        }
        
        public static string Install {
            get {
                return ResourceManager.GetString("Install", resourceCulture);
            }
        }
        
        public static string InstallationFailed {
            get {
                return ResourceManager.GetString("InstallationFailed", resourceCulture);
            }
        }
        
        public static string InstallationMismatch {
            get {
                return ResourceManager.GetString("InstallationMismatch", resourceCulture);
            }
        }
        
        public static string InstallBrushingFur {
            get {
                return ResourceManager.GetString("InstallBrushingFur", resourceCulture);
            }
        }
        
        public static string InstallCleaningPaws {
            get {
                return ResourceManager.GetString("InstallCleaningPaws", resourceCulture);
            }
        }
        
        public static string InstallEncryptingBear {
            get {
                return ResourceManager.GetString("InstallEncryptingBear", resourceCulture);
            }
        }
        
        public static string InstallingTitle {
            get {
                return ResourceManager.GetString("InstallingTitle", resourceCulture);
            }
        }
        
        public static string InstallTellingSecret {
            get {
                return ResourceManager.GetString("InstallTellingSecret", resourceCulture);
            }
        }
        
        public static string InstallUnboxingBear {
            get {
                return ResourceManager.GetString("InstallUnboxingBear", resourceCulture);
            }
        }
        
        public static string LaunchObroRia {
            get {
                return ResourceManager.GetString("LaunchObroRia", resourceCulture);
            }
        }
        
        public static string Licence {
            get {
                return ResourceManager.GetString("Licence", resourceCulture);
            }
        }
        
        public static string LocationDescription {
            get {
                return ResourceManager.GetString("LocationDescription", resourceCulture);
            }
        }
        
        public static string LocationTitle {
            get {
                return ResourceManager.GetString("LocationTitle", resourceCulture);
            }
        }
        
        public static string MismatchDownload {
            get {
                return ResourceManager.GetString("MismatchDownload", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string Restart {
            get {
                return ResourceManager.GetString("Restart", resourceCulture);
            }
        }
        
        public static string RestartRequired {
            get {
                return ResourceManager.GetString("RestartRequired", resourceCulture);
            }
        }
        
        public static string SpaceAvailable {
            get {
                return ResourceManager.GetString("SpaceAvailable", resourceCulture);
            }
        }
        
        public static string SpaceRequired {
            get {
                return ResourceManager.GetString("SpaceRequired", resourceCulture);
            }
        }
        
        public static string Uninstall {
            get {
                return ResourceManager.GetString("Uninstall", resourceCulture);
            }
        }
        
        public static string UninstallBearFur {
            get {
                return ResourceManager.GetString("UninstallBearFur", resourceCulture);
            }
        }
        
        public static string UninstallCallsLate {
            get {
                return ResourceManager.GetString("UninstallCallsLate", resourceCulture);
            }
        }
        
        public static string UninstalledTitle {
            get {
                return ResourceManager.GetString("UninstalledTitle", resourceCulture);
            }
        }
        
        public static string UninstallErased {
            get {
                return ResourceManager.GetString("UninstallErased", resourceCulture);
            }
        }
        
        public static string UninstallEyesMeet {
            get {
                return ResourceManager.GetString("UninstallEyesMeet", resourceCulture);
            }
        }
        
        public static string UninstallGoingOut {
            get {
                return ResourceManager.GetString("UninstallGoingOut", resourceCulture);
            }
        }
        
        public static string UninstallingTitle {
            get {
                return ResourceManager.GetString("UninstallingTitle", resourceCulture);
            }
        }
        
        public static string UninstallObroRia {
            get {
                return ResourceManager.GetString("UninstallObroRia", resourceCulture);
            }
        }
        
        public static string UninstallTitle {
            get {
                return ResourceManager.GetString("UninstallTitle", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string UpdateCrackingPaw {
            get {
                return ResourceManager.GetString("UpdateCrackingPaw", resourceCulture);
            }
        }
        
        public static string UpdateFlossingBearTeeth {
            get {
                return ResourceManager.GetString("UpdateFlossingBearTeeth", resourceCulture);
            }
        }
        
        public static string UpdateFramework {
            get {
                return ResourceManager.GetString("UpdateFramework", resourceCulture);
            }
        }
        
        public static string UpdateRemovingBugs {
            get {
                return ResourceManager.GetString("UpdateRemovingBugs", resourceCulture);
            }
        }
        
        public static string UpdateTestingMemory {
            get {
                return ResourceManager.GetString("UpdateTestingMemory", resourceCulture);
            }
        }
        
        public static string UpdateTitle {
            get {
                return ResourceManager.GetString("UpdateTitle", resourceCulture);
            }
        }
        
        public static string UpdateWhisperingCompliments {
            get {
                return ResourceManager.GetString("UpdateWhisperingCompliments", resourceCulture);
            }
        }
        
        public static string UpdatingFirmBear {
            get {
                return ResourceManager.GetString("UpdatingFirmBear", resourceCulture);
            }
        }
        
        public static string UpdatingTitle {
            get {
                return ResourceManager.GetString("UpdatingTitle", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
    }
}
