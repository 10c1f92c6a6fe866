namespace DigitoolInterface
{
  using System;

  /// <summary>
  /// serialize and support the Digitool indexed numeric command
  /// n.b. Digitool use big endian chunks, and little endian syntax.
  /// </summary>
  [Serializable]
  public class DigitoolIndexedNumericCommand : IDigitoolCommand
  {
    /// <summary>
    /// 0x53 is the marker Parse checks for. The fields form one 10 byte block in the order command,
    /// channel, func, subfunc, value.
    /// </summary>
    public ushort command = 0x53;    // always S, big endian / little endian issues = 0x0053
    public ushort channel;
    public ushort func;
    public ushort subfunc;     // often set to zero, n.b. without swapping endian reads as subfunc is a chunk in 0x4003, it's at the end of the data string
    public ushort value;    // value follows endian protocal

    public int Value
    {
      get { return value; }
      // The cast to ushort wraps negative input. For example -1 is stored as 65535.
      set { this.value = ( ushort )value; }
    }

    public void fromBuffer( byte[] buffer )
    {
      ushort[] v = new ushort[ 5 ];
      // Exactly 10 bytes are copied in machine byte order. A shorter buffer throws
      // ArgumentException.
      System.Buffer.BlockCopy( buffer, 0, v, 0, v.Length * sizeof( ushort ) );
      command = v[ 0 ];
      channel = v[ 1 ];
      func = v[ 2 ];
      subfunc = v[ 3 ];
      value = v[ 4 ];
    }

    public DigitoolIndexedNumericCommand()
    {
    }

    public IDigitoolCommand ReturnCopy()
    {
      return new DigitoolIndexedNumericCommand( this );
    }

    public void CopyFrom( IDigitoolCommand arg )
    {
      // Unlike the string types, a null argument or one of another type leaves every field
      // unchanged.
      if ( arg == null )
        return;

      if ( !( arg is DigitoolIndexedNumericCommand ) )
        return;

      channel = ( arg as DigitoolIndexedNumericCommand ).channel;
      command = ( arg as DigitoolIndexedNumericCommand ).command;
      func = ( arg as DigitoolIndexedNumericCommand ).func;
      subfunc = ( arg as DigitoolIndexedNumericCommand ).subfunc;
      value = ( arg as DigitoolIndexedNumericCommand ).value;
    }

    public DigitoolIndexedNumericCommand( DigitoolIndexedNumericCommand arg )
    {
      CopyFrom( arg );
    }

    #region Commands
    /// <summary>
    /// command strings must have the same sub function, function and command name
    /// and must be located at the same index, with the same value to return true
    /// </summary>
    public bool Matches( IDigitoolCommand arg )
    {
      if ( !( arg is DigitoolIndexedNumericCommand ) )
        return false;
      return ( ( command == ( arg as DigitoolIndexedNumericCommand ).command ) &&
        ( channel == ( arg as DigitoolIndexedNumericCommand ).channel ) &&
         ( func == ( arg as DigitoolIndexedNumericCommand ).func ) &&
         ( subfunc == ( arg as DigitoolIndexedNumericCommand ).subfunc ) &&
         ( value == ( arg as DigitoolIndexedNumericCommand ).value ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a specific (perhaps wildcard) index channel
    /// variance in values is ignored
    /// </summary>
    public bool MatchesIgnoreValue( IDigitoolCommand arg )
    {
      if ( !( arg is DigitoolIndexedNumericCommand ) )
        return false;
      // Every field except value must be equal.
      return ( ( command == ( arg as DigitoolIndexedNumericCommand ).command ) &&
        ( channel == ( arg as DigitoolIndexedNumericCommand ).channel ) &&
         ( func == ( arg as DigitoolIndexedNumericCommand ).func ) &&
         ( subfunc == ( arg as DigitoolIndexedNumericCommand ).subfunc ) );

    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a specific (perhaps wildcard) index channel
    /// variance in values and the index channel are ignored
    /// </summary>
    public bool MatchesIgnoreValueAndChannel( IDigitoolCommand arg )
    {
      if ( !( arg is DigitoolIndexedNumericCommand ) )
        return false;
      // Command, func and subfunc must be equal, so any channel matches.
      return ( ( command == ( arg as DigitoolIndexedNumericCommand ).command ) &&
         ( func == ( arg as DigitoolIndexedNumericCommand ).func ) &&
         ( subfunc == ( arg as DigitoolIndexedNumericCommand ).subfunc ) );
    }

    /// <summary>
    /// string buffer of the command and properties
    /// it follows then, that this return string is critacal in formatting
    /// the strings AS THEY WOULD BE RECEIVED FROM THE HARDWARE
    /// and must be fully tested to work correctly
    /// </summary>
    public byte[] asBuffer()
    {
      // The three extra zero words are padding, making an 8 word, 16 byte block.
      ushort[] v =  new ushort[ 8 ] { command, channel, func, subfunc, value, 0, 0, 0 };
      int n = v.Length * sizeof( ushort );
      // sizeBytes is 17: ten data bytes plus seven padding bytes. The last byte of the 17 lies
      // past the 16 byte block.
      var str = new byte[ sizeBytes() ];
      System.Buffer.BlockCopy( v, 0, str, 0, n );
      // The final byte is set to the '%' terminator, 0x25.
      str[ sizeBytes() - 1 ] = 0x25;
      return str;
    }

    /// <summary>
    /// determine the variant size of this object
    /// </summary>
    public uint sizeBytes()
    {
      return 2 + 2 + 2 + 2 + 2 + 7;
    }
    #endregion
  }
}
