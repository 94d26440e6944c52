namespace TormeLia.ViGEmSdk
{
    /// <summary>
    /// A button of the virtual Xbox 360 controller, by its index in ButtonNames.
    /// </summary>
    public class viGEmButton
    {
        public static readonly string[] ButtonNames = { "Y", "X", "B", "A", "Up", "Down", "Right", "Left", "RightShoulder", "LeftShoulder", "RightThumb", "LeftThumb", "Back", "Start", "Guide" };

        public int buttonId;

        public string buttonName
        {
            get { return buttonId >= 0 && buttonId < ButtonNames.Length ? ButtonNames[buttonId] : ""; }
        }

        public viGEmButton Clone()
        {
            return new viGEmButton()
            {
                buttonId = this.buttonId
            };
        }
    }

    /// <summary>
    /// A stick axis (type AXIS, axisId into AxisNames) or a trigger (type SLIDER, sliderId into
    /// SliderNames) of the virtual Xbox 360 controller.
    /// </summary>
    public class viGEmAxis
    {
        public static readonly string[] AxisNames = { "LeftThumbX", "LeftThumbY", "RightThumbX", "RightThumbY" };
        public static readonly string[] SliderNames = { "LeftTrigger", "RightTrigger" };

        public VIGEM_AXIS_TYPE type;
        public int axisId;
        public int sliderId;

        public string axisName
        {
            get { return axisId >= 0 && axisId < AxisNames.Length ? AxisNames[axisId] : ""; }
        }

        public string sliderName
        {
            get { return sliderId >= 0 && sliderId < SliderNames.Length ? SliderNames[sliderId] : ""; }
        }

        public viGEmAxis Clone()
        {
            return new viGEmAxis()
            {
                type = this.type,
                axisId = this.axisId,
                sliderId = this.sliderId
            };
        }
    }
}
