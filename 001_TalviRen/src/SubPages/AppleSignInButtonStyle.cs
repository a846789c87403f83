/*
 * Three look options for the Apple sign-in button: Black, White, WhiteOutline.
 */
namespace TalviRen.SubPages
{
    public enum AppleSignInButtonStyle
    {
        Black, White, WhiteOutline
    }
}
