/*
 * Integer size and spacing constants for an action area made of buttons, a separation space and a
 * logo, with a small correction for the logo text width.
 */
namespace OEMFDTContainer.Controls.ButtonlessUi
{
    static class UiControlConstants
    {
        #region Constants

        public const int ActionAreaButtonDistance = 10;

        public const int ActionAreaButtonHeight = 28;

        public const int ActionAreaButtonWidth = 100;

        public const int ActionAreaSeparationSpaceWidth = 30;

        public const int ActionAreaLogoSpaceHorizontal = 10;

        public const int ActionAreaLogoSpaceVertical = 10;

        public const int ActionAreaLogoTextWidthCorrection = 3;

        #endregion
    }
}
