// Stand-in for the teach pendant's framework (not here): the plug-in registration types that it
// reads and calls.
namespace DRAVEVIO.Robotics.Taf.Base
{
    using System;

    public enum TacContainerType
    {
        View
    }

    public enum TacStartPanelItemTag
    {
    }

    public interface ITacSetup
    {
        bool Install(object tafSite, object initData);

        void Uninstall();
    }

    public interface ITacActivation
    {
        void Activate();

        void Deactivate();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacStartPanelInfoAttribute : Attribute
    {
        public TacStartPanelInfoAttribute(string textKey, string assemblyName, string className)
        {
            this.TextKey = textKey;
            this.AssemblyName = assemblyName;
            this.ClassName = className;
        }

        public string TextKey { get; private set; }

        public string AssemblyName { get; private set; }

        public string ClassName { get; private set; }

        public TacStartPanelItemTag ItemTag { get; set; }

        public string ImagePath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacAttribute : Attribute
    {
        public TacAttribute(TacContainerType containerType, string captionKey, string imagePath)
        {
            this.ContainerType = containerType;
            this.CaptionKey = captionKey;
            this.ImagePath = imagePath;
        }

        public TacContainerType ContainerType { get; private set; }

        public string CaptionKey { get; private set; }

        public string ImagePath { get; private set; }
    }
}
