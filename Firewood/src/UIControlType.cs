namespace Firewood
{
    /// <summary>
    /// Picks which editor control is bound to a value; the comment on each member names its control
    /// class.
    /// </summary>
    public enum UIControlType
    {
        /// <summary>
        /// Bound to UITextbox.
        /// </summary>
        TextBox,

        /// <summary>
        /// Bound to UISpinButton.
        /// </summary>
        NumericUpDown,

        /// <summary>
        /// Bound to UICheckbox.
        /// </summary>
        CheckBox,

        /// <summary>
        /// Bound to UIDropDown.
        /// </summary>
        ComboBox,

        /// <summary>
        /// Bound to UIColor.
        /// </summary>
        ColorClass,

        /// <summary>
        /// Bound to UIVector3.
        /// </summary>
        Vector3Class,

        /// <summary>
        /// Bound to UIFileSelector.
        /// </summary>
        Texture,

        /// <summary>
        /// Bound to UITextureRegion.
        /// </summary>
        TextureRegion,

        /// <summary>
        /// Bound to UIAnimSelect.
        /// </summary>
        StateMachine,

        Float,

        InGameDropdown
    }
}
