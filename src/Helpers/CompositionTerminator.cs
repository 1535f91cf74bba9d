/*
 * Names four line endings stored as a ruleset's Terminator; each ElementCode pairs a readable
 * label with its character sequence.
 */
namespace DuoSerialKeyboardEmulator.Helpers
{    
        public enum CompositionTerminator
        {
            [ElementCode("None", "")]
            None,

            [ElementCode(@"Carriage return (CR)", "\r")]
            CarriageReturn,

            [ElementCode(@"Newline (LF)", "\n")]
            NewLine,

            [ElementCode(@"Carriage and new line (CR LF)", "\r\n")]
            CarriageNewLine

        }
}
