namespace WindAlarm {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal strings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WindAlarm.strings", typeof(strings).Assembly);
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
        
        internal static string ADD_AUTOSTART {
            get {
                return ResourceManager.GetString("ADD_AUTOSTART", resourceCulture);
            }
        }
        
        internal static string ASK_DELETE_DATA {
            get {
                return ResourceManager.GetString("ASK_DELETE_DATA", resourceCulture);
            }
        }
        
        internal static string BC {
            get {
                return ResourceManager.GetString("BC", resourceCulture);
            }
        }
        
        internal static string BKN {
            get {
                return ResourceManager.GetString("BKN", resourceCulture);
            }
        }
        
        internal static string BL {
            get {
                return ResourceManager.GetString("BL", resourceCulture);
            }
        }
        
        internal static string BR {
            get {
                return ResourceManager.GetString("BR", resourceCulture);
            }
        }
        
        internal static string CAVOK {
            get {
                return ResourceManager.GetString("CAVOK", resourceCulture);
            }
        }
        
        internal static string CLR {
            get {
                return ResourceManager.GetString("CLR", resourceCulture);
            }
        }
        
        internal static string DEL_AUTOSTART {
            get {
                return ResourceManager.GetString("DEL_AUTOSTART", resourceCulture);
            }
        }
        
        internal static string DR {
            get {
                return ResourceManager.GetString("DR", resourceCulture);
            }
        }
        
        internal static string DS {
            get {
                return ResourceManager.GetString("DS", resourceCulture);
            }
        }
        
        internal static string DU {
            get {
                return ResourceManager.GetString("DU", resourceCulture);
            }
        }
        
        internal static string DZ {
            get {
                return ResourceManager.GetString("DZ", resourceCulture);
            }
        }
        
        internal static string ERR_APPFILE_NOTFOUND {
            get {
                return ResourceManager.GetString("ERR_APPFILE_NOTFOUND", resourceCulture);
            }
        }
        
        internal static string ERR_SENDMAIL {
            get {
                return ResourceManager.GetString("ERR_SENDMAIL", resourceCulture);
            }
        }
        
        internal static string ERR_WRITECONFIGFILE {
            get {
                return ResourceManager.GetString("ERR_WRITECONFIGFILE", resourceCulture);
            }
        }
        
        internal static string FC {
            get {
                return ResourceManager.GetString("FC", resourceCulture);
            }
        }
        
        internal static string FEW {
            get {
                return ResourceManager.GetString("FEW", resourceCulture);
            }
        }
        
        internal static string FG {
            get {
                return ResourceManager.GetString("FG", resourceCulture);
            }
        }
        
        internal static string FU {
            get {
                return ResourceManager.GetString("FU", resourceCulture);
            }
        }
        
        internal static string FZ {
            get {
                return ResourceManager.GetString("FZ", resourceCulture);
            }
        }
        
        internal static string GR {
            get {
                return ResourceManager.GetString("GR", resourceCulture);
            }
        }
        
        internal static string GS {
            get {
                return ResourceManager.GetString("GS", resourceCulture);
            }
        }
        
        internal static string HUMIDITY_REL {
            get {
                return ResourceManager.GetString("HUMIDITY_REL", resourceCulture);
            }
        }
        
        internal static string HZ {
            get {
                return ResourceManager.GetString("HZ", resourceCulture);
            }
        }
        
        internal static string IC {
            get {
                return ResourceManager.GetString("IC", resourceCulture);
            }
        }
        
        internal static string MI {
            get {
                return ResourceManager.GetString("MI", resourceCulture);
            }
        }
        
        internal static string MINUS {
            get {
                return ResourceManager.GetString("MINUS", resourceCulture);
            }
        }
        
        internal static string MODERATE {
            get {
                return ResourceManager.GetString("MODERATE", resourceCulture);
            }
        }
        
        internal static string MSG_SEARCH_NOT_FOUND {
            get {
                return ResourceManager.GetString("MSG_SEARCH_NOT_FOUND", resourceCulture);
            }
        }
        
        internal static string MSG_SELECTSTATION {
            get {
                return ResourceManager.GetString("MSG_SELECTSTATION", resourceCulture);
            }
        }
        
        internal static string NOTIFY_NODATA {
            get {
                return ResourceManager.GetString("NOTIFY_NODATA", resourceCulture);
            }
        }
        
        internal static string NOTIFY_NOSTATIONS {
            get {
                return ResourceManager.GetString("NOTIFY_NOSTATIONS", resourceCulture);
            }
        }
        
        internal static string OVC {
            get {
                return ResourceManager.GetString("OVC", resourceCulture);
            }
        }
        
        internal static string PE {
            get {
                return ResourceManager.GetString("PE", resourceCulture);
            }
        }
        
        internal static string PL {
            get {
                return ResourceManager.GetString("PL", resourceCulture);
            }
        }
        
        internal static string PLUS {
            get {
                return ResourceManager.GetString("PLUS", resourceCulture);
            }
        }
        
        internal static string PO {
            get {
                return ResourceManager.GetString("PO", resourceCulture);
            }
        }
        
        internal static string PR {
            get {
                return ResourceManager.GetString("PR", resourceCulture);
            }
        }
        
        internal static string PRESSURE_HPA {
            get {
                return ResourceManager.GetString("PRESSURE_HPA", resourceCulture);
            }
        }
        
        internal static string PY {
            get {
                return ResourceManager.GetString("PY", resourceCulture);
            }
        }
        
        internal static string RA {
            get {
                return ResourceManager.GetString("RA", resourceCulture);
            }
        }
        
        internal static string SA {
            get {
                return ResourceManager.GetString("SA", resourceCulture);
            }
        }
        
        internal static string SCT {
            get {
                return ResourceManager.GetString("SCT", resourceCulture);
            }
        }
        
        internal static string SG {
            get {
                return ResourceManager.GetString("SG", resourceCulture);
            }
        }
        
        internal static string SH {
            get {
                return ResourceManager.GetString("SH", resourceCulture);
            }
        }
        
        internal static string SKC {
            get {
                return ResourceManager.GetString("SKC", resourceCulture);
            }
        }
        
        internal static string SN {
            get {
                return ResourceManager.GetString("SN", resourceCulture);
            }
        }
        
        internal static string SQ {
            get {
                return ResourceManager.GetString("SQ", resourceCulture);
            }
        }
        
        internal static string SS {
            get {
                return ResourceManager.GetString("SS", resourceCulture);
            }
        }
        
        internal static string STATUS_NEXTUPDATE {
            get {
                return ResourceManager.GetString("STATUS_NEXTUPDATE", resourceCulture);
            }
        }
        
        internal static string STATUS_READY {
            get {
                return ResourceManager.GetString("STATUS_READY", resourceCulture);
            }
        }
        
        internal static string STATUS_START {
            get {
                return ResourceManager.GetString("STATUS_START", resourceCulture);
            }
        }
        
        internal static string STATUS_UPDATE {
            get {
                return ResourceManager.GetString("STATUS_UPDATE", resourceCulture);
            }
        }
        
        internal static string TS {
            get {
                return ResourceManager.GetString("TS", resourceCulture);
            }
        }
        
        internal static string UP {
            get {
                return ResourceManager.GetString("UP", resourceCulture);
            }
        }
        
        internal static string VA {
            get {
                return ResourceManager.GetString("VA", resourceCulture);
            }
        }
        
        internal static string VC {
            get {
                return ResourceManager.GetString("VC", resourceCulture);
            }
        }
        
        internal static string WIND_VRB {
            get {
                return ResourceManager.GetString("WIND_VRB", resourceCulture);
            }
        }
    }
}
