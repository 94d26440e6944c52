namespace TormeLia.vMouseSdk
{
    /// <summary>
    /// A mouse action sent as output: button is one of Left, LeftDouble, Middle, Right, MoveLeft,
    /// MoveRight, MoveUp, MoveDown, WheelUp, WheelDown; scale is the move distance or wheel notches.
    /// </summary>
    public class vMouseButton
    {
        public string button;
        public int scale;

        public vMouseButton Clone()
        {
            return new vMouseButton()
            {
                button = this.button,
                scale = this.scale
            };
        }
    }

    /// <summary>
    /// A mouse pointer axis driven by an axis assignment.
    /// </summary>
    public class vMouseAxis
    {
        public VMOUSE_AXIS_TYPE type;

        public vMouseAxis Clone()
        {
            return new vMouseAxis()
            {
                type = this.type
            };
        }
    }
}
