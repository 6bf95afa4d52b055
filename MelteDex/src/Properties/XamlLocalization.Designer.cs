namespace MelteDex.Properties {
    /// <summary>
    ///   A strongly typed resource class for the texts that XAML reads through x:Static, which needs
    ///   public members.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class XamlLocalization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal XamlLocalization() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MelteDex.Properties.XamlLocalization", typeof(XamlLocalization).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static string See_Demo {
            get {
                return ResourceManager.GetString("See_Demo");
            }
        }
        
        public static string Inactive {
            get {
                return ResourceManager.GetString("Inactive");
            }
        }
        
        public static string No_Problems {
            get {
                return ResourceManager.GetString("No_Problems");
            }
        }
        
        public static string Words {
            get {
                return ResourceManager.GetString("Words");
            }
        }
        
        public static string Warn {
            get {
                return ResourceManager.GetString("Warn");
            }
        }
        
        public static string Security_Question_Pet {
            get {
                return ResourceManager.GetString("Security_Question_Pet");
            }
        }
        
        public static string Security_Question_City {
            get {
                return ResourceManager.GetString("Security_Question_City");
            }
        }
        
        public static string Security_Question_Maiden_Name {
            get {
                return ResourceManager.GetString("Security_Question_Maiden_Name");
            }
        }
    }
}
