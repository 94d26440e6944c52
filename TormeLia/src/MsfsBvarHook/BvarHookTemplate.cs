using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.MsfsBvarHook
{
    /// <summary>
    /// The model behaviour file (MELBETRA_Lvar_To_Bvar.xml) written by LvarToBvarConfig: one
    /// template "AAO_Lvar_To_Bvar_Handler" holding one component per mapping profile. The base
    /// input template includes the file and uses the template by that name.
    /// </summary>
    [XmlRoot(ElementName = "ModelBehaviors")]
    public class BvarHookTemplate
    {
        public const String TemplateName = "AAO_Lvar_To_Bvar_Handler";

        [XmlIgnore]
        public List<Component> component;

        [XmlElement(ElementName = "Template")]
        public HookTemplate Template
        {
            get { return new HookTemplate() { Name = TemplateName, component = component }; }
            set { component = value?.component; }
        }

        public class HookTemplate
        {
            [XmlAttribute(AttributeName = "Name")]
            public String Name;
            [XmlElement(ElementName = "Component")]
            public List<Component> component;
        }
    }

    /// <summary>
    /// A behaviour component; its update code comes from the templates it uses.
    /// </summary>
    public class Component
    {
        [XmlAttribute(AttributeName = "ID")]
        public String id;
        [XmlElement(ElementName = "UseTemplate")]
        public List<UseTemplate> useTemplate;
    }

    /// <summary>
    /// Use of the simulator's generic update template: UPDATE_CODE runs FREQUENCY times a second.
    /// </summary>
    public class UseTemplate
    {
        [XmlAttribute(AttributeName = "Name")]
        public String name = "ASOBO_GT_Update";
        [XmlElement(ElementName = "FREQUENCY")]
        public int frequency;
        [XmlElement(ElementName = "UPDATE_CODE")]
        public String updateCode;
    }
}
