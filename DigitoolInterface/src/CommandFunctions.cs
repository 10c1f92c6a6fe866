/*
 * Renders a command as readable text. The binary numeric command becomes five space-separated
 * groups of four hex digits, and every other command becomes the ASCII text of its buffer.
 */
namespace DigitoolInterface
{
  using System;
  using System.Text;

  public static class CommandFunctions
  {
    public static String asString( this IDigitoolCommand cmd )
    {
      if ( cmd is DigitoolIndexedNumericCommand )
      {
        DigitoolIndexedNumericCommand numericCommand = cmd as DigitoolIndexedNumericCommand;
        // Each ushort gives two bytes in host byte order. On little-endian hosts the low byte
        // comes first, so command 0x0053 prints as 5300.
        var chars = System.BitConverter.GetBytes( numericCommand.command );
        var charc = System.BitConverter.GetBytes( numericCommand.channel );
        var charf = System.BitConverter.GetBytes( numericCommand.func );
        var charsf = System.BitConverter.GetBytes( numericCommand.subfunc );
        var charv = System.BitConverter.GetBytes( numericCommand.value );
        return String.Format( "{0:X2}", chars[0] ) + String.Format( "{0:X2}", chars[1] ) + " " + 
               String.Format( "{0:X2}", charc[0] ) + String.Format( "{0:X2}", charc[1] ) + " " + 
               String.Format( "{0:X2}", charf[0] ) + String.Format( "{0:X2}", charf[1] ) + " " + 
               String.Format( "{0:X2}", charsf[0] ) + String.Format( "{0:X2}", charsf[1] ) + " " + 
               String.Format( "{0:X2}", charv[0] ) + String.Format( "{0:X2}", charv[1] );
      }
      else
      {
        string s = Encoding.ASCII.GetString( cmd.asBuffer() );
        // Trim removes only whitespace, so the '%' terminator from asBuffer stays; a LOCK command
        // shows as LOCK%.
        s = s.Trim();
        return s;
      }
    }
  }
}
