// Stand-in for the game's bridge to the platform's sign-in and billing SDK, which is not rebuilt:
// an empty class, so that the project can ask for its instance.
public class SdkInterface
{
}
