using System;
using System.Linq;
using System.Text;

namespace DigitoolInterface
{
  /// <summary>
  /// Maps a raw device response to a typed command object, using either its binary marker or the
  /// first text token.
  /// </summary>
  public static class DigitoolCommandParser
  {
    /// <summary>
    /// supply a buffer formatted response from an external Digitool matrix, and 
    /// instanciate the relevant command object supporting IDigitoolCommand
    /// </summary>
    public static IDigitoolCommand Parse( byte[] buffer )
    {
      // The buffer must hold at least two bytes, or the index checks below throw before any type
      // is chosen.
      IDigitoolCommand r = null;

      // check obvious nulls on all types including numridic types
      if ( buffer[0] == 0x00 )
        return null;

      // check obvious numerics
      if ( ( buffer[0] == 0x53 ) && ( buffer[1] == 0x00 ) )
      {
        // A leading 0x53 followed by 0x00 is the little endian layout of the binary command word
        // 0x0053. It is tested before any text decoding, because this buffer is not ASCII text.
        r = new DigitoolIndexedNumericCommand();
        r.fromBuffer( buffer );
        return r;
      }

      try
      {
        // send trailing characters until a space or a c-terminator
        // this is the length of the command statement
        string str = Encoding.ASCII.GetString( buffer, 0, buffer.Length );
        // The same separators as the fromBuffer methods, so split[0] is the bare command name. For
        // example "SENSITIVITY 3 -10%" gives "SENSITIVITY".
        var split = str.Split( new[] { '\0', '%', ' ' } );
        switch( split[0] ) 
        {
          // string index then string
          case "OUTPUTNAME":
          // Tokens are compared with exact case, so an unknown or lower case name falls through to
          // the exception below.
          case "INPUTNAME":
            r = new DigitoolIndexedStringStringCommand();
            r.fromBuffer( buffer );
            return r;

          // string index numeric
          case "SENSITIVITY":
          case "MAXOUTLEVEL":
          case "PHANTOMPOW":
          // COPYIN and COPYOUT below are also routed to this type. Both groups parse as name,
          // index and number.
          case "PSERIAL":
            r = new DigitoolIndexedStringNumericCommand();
            r.fromBuffer( buffer );
            return r;

          // dual strings numeric
          case "SC":
          case "CV":
            r = new DigitoolIndexedDualStringNumericCommand();
            r.fromBuffer( buffer );
            return r;

          // single string commands
          case "CLEARMATRIX":
          case "LOCK":
            r = new DigitoolSingleStringCommand();
            r.fromBuffer( buffer );
            return r;
            
          // indexed string command with no args
          case "LOADP":
          case "SAVEP":
            r = new DigitoolIndexedStringCommandNoArgument();
            r.fromBuffer( buffer );
            return r;

          // indexed string command with numeric
          case "COPYIN":
          case "COPYOUT":
            r = new DigitoolIndexedStringNumericCommand();
            r.fromBuffer( buffer );
            return r;

            // indexed string and string soft panel names
          case "PNAME":
            r = new DigitoolIndexedStringStringCommand();
            r.fromBuffer( buffer );
            return r;
            
          // string only alarm buzz
          case "BLINK":
          case "VERSION":
          case "ENTER":
            r = new DigitoolSingleStringCommand();
            r.fromBuffer( buffer );
            return r;
          
          // double strings
          case "CHANGEPASS":
            r = new DigitoolDualStringCommand();
            r.fromBuffer( buffer );
            return r;
            
          // double strings for IP etc
          case "IPADDR":
          case "ID":
          case "SUBNET":
          case "GATEWAY":
          // UNLOCK below is routed to the same dual string type. When it carries no argument,
          // StringValue becomes the empty token after the name.
          case "DHCP":
          case "SECURITY":
          case "VE":
          case "PASSWORD":
            r = new DigitoolDualStringCommand();
            r.fromBuffer( buffer );
            return r;
            
          // commands that may or may not have an argument
          case "UNLOCK":
            r = new DigitoolDualStringCommand();
            r.fromBuffer( buffer );
            return r;

          // get actual/set requested cross point mute
          case "XPOINTMUTE":
            r = new DigitoolIndexedDualStringNumericCommand();
            r.fromBuffer( buffer );
            return r;
        }

        // Reached only when no case returned. The decoded text is placed in the message so the
        // rejected response can be seen.
        throw new ArgumentException( "unrecognised command, buffer: " + str );
      }
      catch( Exception ex )
      {
        // Rethrowing with "throw ex" resets the stack trace to this method.
        throw ex;
      }
    }
  }
}
