/*
 * Names five whitespace separators; each member's ElementCode pairs a braced display label with
 * its literal character sequence.
 */
namespace DuoSerialKeyboardEmulator.Helpers
{
    public enum CompositionConstant
     {
         [ElementCode("{Tabulation}", "\t")]
         Tabulation,

         [ElementCode("{Space}", " ")]
         Space,

         [ElementCode(@"{Car. ret. (CR)}", "\r")]
         CarriageReturn,

         [ElementCode("{Newline (LF)}", "\n")]
         NewLine,

         [ElementCode("{CR LF}", "\r\n")]
         CarriageNewLine

     }
}
