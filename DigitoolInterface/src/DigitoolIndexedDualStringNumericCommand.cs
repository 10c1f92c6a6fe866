namespace DigitoolInterface
{
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Holds a command of the form "NAME index SECOND value%", where the second part may contain one
  /// space.
  /// </summary>
  [Serializable]
  public class DigitoolIndexedDualStringNumericCommand : IStringCommand, IStringValue
  {
    #region Command Fields
    string commandNamePart1;
    string commandNamePart2;
    int index;

    public string StringValue { get; set; }

    private int value;
    public int Value
    {
      get { return value; }
      // The cast to short wraps values outside -32768..32767.
      set { this.value = ( short )value; }
    } 
    #endregion

    public Func<byte[]> convertToBuffer;

    public IDigitoolCommand ReturnCopy()
    {
      return new DigitoolIndexedDualStringNumericCommand( this );
    }

    #region as Buffer Conversion
    /// <summary>
    /// string buffer of the command and properties
    /// it follows then, that this return string is critacal in formatting
    /// the strings AS THEY WOULD BE RECEIVED FROM THE HARDWARE
    /// and must be fully tested to work correctly
    /// </summary>
    private byte[] defaultAsBuffer()
    {
      // Produces, for example, "SC 2 GAIN 5%". The index sits between the two name parts.
      var str =  commandNamePart1 + " " + index.ToString() + 
                 " " + commandNamePart2 + " " + value.ToString() + "%";
      var r = Encoding.ASCII.GetBytes( str );
      return r;
    }

    /// <summary>
    /// string buffer of the command and properties
    /// it follows then, that this return string is critacal in formatting
    /// the strings AS THEY WOULD BE RECEIVED FROM THE HARDWARE
    /// and must be fully tested to work correctly
    /// </summary>
    public byte[] asBuffer()
    {
      return convertToBuffer();
    }
    #endregion

    #region Commands
    /// <summary>
    /// command strings must have the same companion strings
    /// and must be located at the same index, with the same value
    /// </summary>
    public bool Matches( IDigitoolCommand arg )
    {
      // Each level adds one field to the level below. MatchesIgnoreValueAndChannel does the type
      // check, so the later casts cannot be null.
      return ( MatchesIgnoreValue( arg ) &&
              ( ( arg as DigitoolIndexedDualStringNumericCommand ).value == value ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when companion string is provided and a specific (perhaps wildcard) index channel
    /// variance in values is ignored
    /// </summary>
    public bool MatchesIgnoreValue( IDigitoolCommand arg )
    {
      return ( MatchesIgnoreValueAndChannel( arg ) &&
              ( ( arg as DigitoolIndexedDualStringNumericCommand ).index == index ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a companion string is given, variance in the index channel and values are ignored
    /// </summary>
    public bool MatchesIgnoreValueAndChannel( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolIndexedDualStringNumericCommand ) &&
              ( ( arg as DigitoolIndexedDualStringNumericCommand ).commandNamePart1 == commandNamePart1 ) &&
              ( ( arg as DigitoolIndexedDualStringNumericCommand ).commandNamePart2 == commandNamePart2 ) );
    }

    /// <summary>
    /// determine the variant size of this object
    /// </summary>
    public uint sizeBytes()
    {
      return ( uint )asBuffer().Length;
    }

    /// <summary>
    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolIndexedDualStringNumericCommand( IDigitoolCommand arg )
    {
      // CopyFrom expects a non null argument of this same type.
      CopyFrom( arg );
      convertToBuffer = defaultAsBuffer;
    }

    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolIndexedDualStringNumericCommand()
    {
      convertToBuffer = defaultAsBuffer;
    }
    public DigitoolIndexedDualStringNumericCommand( string str1, string str2, int channel, int value )
    {
      commandNamePart1 = str1;
      commandNamePart2 = str2;
      index = channel;
      Value = value;
      convertToBuffer = defaultAsBuffer;
    }

    /// <summary>
    /// for copying the values from one instance to another when 
    /// passed by reference
    /// </summary>
    public void CopyFrom( IDigitoolCommand arg )
    {
      DigitoolIndexedDualStringNumericCommand obj = ( arg as DigitoolIndexedDualStringNumericCommand );
      index = obj.index;
      commandNamePart1 = obj.commandNamePart1;
      commandNamePart2 = obj.commandNamePart2;
      // This bypasses the short cast, but the source value was already limited when it was set
      // through Value or parsed.
      value = obj.value;
    }

    /// <summary>
    /// developer is responsible for parsing all possability
    /// developer is responsible for formatting the string correctly
    /// </summary>
    public void fromBuffer( byte[] buffer )
    {
      try
      {
        string responseIpc = Encoding.ASCII.GetString( buffer, 0, buffer.Length );
        var split = responseIpc.Split( new[] { '\0', '%', ' ' } );

        // count the non blank entries
        int s = 0;
        // Empty tokens come from the '%' or '\0' terminators and from doubled spaces. Only non
        // blank tokens are counted.
        foreach( var k in split )
        {
          if ( k.Length > 0 )
            s++;
        }

        // Indexing assumes there are no empty tokens before the last field. For example "SC 2 GAIN
        // 5%" gives four tokens.
        if ( s == 4 )
        {
          commandNamePart1 = split[0];
          index = Int32.Parse( split[1] );
          commandNamePart2 = split[2];
          value = Int32.Parse( split[3] );
        }
        else if ( s == 5 )
        {
          commandNamePart1 = split[0];
          index = Int32.Parse( split[1] );
          commandNamePart2 = split[2] + " " + split[3];
          value = Int32.Parse( split[4] );
        }
      }
      catch(Exception ex )
      {
        // Parse errors are rethrown here, unlike the other string types, so Parse reports them to
        // its caller.
        throw ex;
      }
    }
    #endregion
  }
}
