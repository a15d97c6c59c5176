// Stand-in for Odin Inspector's attributes (Sirenix.OdinInspector): editor hints only, with no behaviour outside the Unity editor.
using System;

namespace Sirenix.OdinInspector
{
    public enum InfoMessageType { None, Info, Warning, Error }

    public enum InlineEditorModes { GUIOnly }

    public class AssetsOnlyAttribute : Attribute { }

    public class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string group, bool showLabel = true, bool centerLabel = false, float order = 0) { Group = group; ShowLabel = showLabel; CenterLabel = centerLabel; Order = order; }
        public string Group { get; }
        public bool ShowLabel { get; }
        public bool CenterLabel { get; }
        public float Order { get; }
    }

    public class ColorPaletteAttribute : Attribute
    {
        public ColorPaletteAttribute(string paletteName) { PaletteName = paletteName; }
        public string PaletteName { get; }
    }

    public class DisableIfAttribute : Attribute
    {
        public DisableIfAttribute(string condition) { Condition = condition; }
        public string Condition { get; }
    }

    public class DisableInPlayModeAttribute : Attribute { }

    public class DisplayAsStringAttribute : Attribute { }

    public class EnumToggleButtonsAttribute : Attribute { }

    public class GUIColorAttribute : Attribute
    {
        public GUIColorAttribute(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
        public float R { get; }
        public float G { get; }
        public float B { get; }
        public float A { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition, bool animate = true) { Condition = condition; Animate = animate; }
        public string Condition { get; }
        public bool Animate { get; }
    }

    public class HideInEditorModeAttribute : Attribute { }

    public class HideInPlayModeAttribute : Attribute { }

    public class HideLabelAttribute : Attribute { }

    public class HideMonoScriptAttribute : Attribute { }

    public class HideReferenceObjectPickerAttribute : Attribute { }

    public class HorizontalGroupAttribute : Attribute
    {
        public HorizontalGroupAttribute(float width = 0) { Width = width; }
        public float Width { get; }
    }

    public class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string message, InfoMessageType infoMessageType = InfoMessageType.Info) { Message = message; InfoMessageType = infoMessageType; }
        public InfoBoxAttribute(string message, string visibleIf) : this(message) { VisibleIf = visibleIf; }
        public string Message { get; }
        public InfoMessageType InfoMessageType { get; }
        public string VisibleIf { get; }
    }

    public class InlineEditorAttribute : Attribute
    {
        public InlineEditorAttribute(InlineEditorModes inlineEditorMode) { InlineEditorMode = inlineEditorMode; }
        public InlineEditorModes InlineEditorMode { get; }
    }

    public class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text) { Text = text; }
        public string Text { get; }
    }

    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool DraggableItems { get; set; } = true;
    }

    public class OnValueChangedAttribute : Attribute
    {
        public OnValueChangedAttribute(string method, bool includeChildren = false) { Method = method; IncludeChildren = includeChildren; }
        public string Method { get; }
        public bool IncludeChildren { get; }
    }

    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(float order) { Order = order; }
        public float Order { get; }
    }

    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, bool animate = true) { Condition = condition; Animate = animate; }
        public string Condition { get; }
        public bool Animate { get; }
    }

    public class ShowInInspectorAttribute : Attribute { }

    public class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string tab) { Tab = tab; }
        public string Tab { get; }
    }

    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title, string subtitle = null) { Title = title; Subtitle = subtitle; }
        public string Title { get; }
        public string Subtitle { get; }
    }

    public class ValidateInputAttribute : Attribute
    {
        public ValidateInputAttribute(string condition, string defaultMessage = null, InfoMessageType messageType = InfoMessageType.Error) { Condition = condition; DefaultMessage = defaultMessage; MessageType = messageType; }
        public string Condition { get; }
        public string DefaultMessage { get; }
        public InfoMessageType MessageType { get; }
    }
}
