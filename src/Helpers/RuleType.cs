/*
 * Three kinds of composition rule: literal, variable or constant.
 */
namespace DuoSerialKeyboardEmulator.Helpers
{
    public enum RuleType
    {
        Literal,
        Variable,
        Constant
    }
}
