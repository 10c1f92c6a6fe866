namespace DigitoolInterface
{
    /// Interface for any command in our system
    /// 
    /// Used to provide a basic mechanism for allowing any command to be contained
    ///  and manipulated in the same way.
    /// 
    /// Contains an interface to return ownership of any class implementing this
    ///  interface as a buffer, suitable for using in network transmission, and
    ///  provides a interface requirement that allows any class to be initialized
    ///  from a buffer
    /// 
    /// Any class implementing this interface should follow a design pattern
    ///  that ensures the designated member variables of this interface are
    ///  properly initialized as default and constructor values, as some commands
    ///  may require construction with initial values. fromBuffer(byte[] b) may
    ///  be used to ensure this
    /// 
    ///  Note: implementing classes should ensure they meet endianness requirements
    ///  when implementing asBuffer

    public interface IDigitoolCommand
    {
        // Provides a method to deserialize a command from a buffer
        void fromBuffer(byte[] buffer);
        // Provides a method to provide a byte array suitable for network tx
        byte[] asBuffer();

        /// <summary>
        /// The three match variants compare with progressively fewer fields, so the queue can tell
        /// whether a command targets the same control regardless of value or channel.
        /// </summary>
        bool Matches(IDigitoolCommand arg);
        bool MatchesIgnoreValue(IDigitoolCommand arg);
        bool MatchesIgnoreValueAndChannel(IDigitoolCommand arg);

        uint sizeBytes();

        void CopyFrom(IDigitoolCommand arg);

        IDigitoolCommand ReturnCopy();

        /// <summary>
        /// Lets a command's value be read and set as an int without knowing its concrete type.
        /// </summary>
        int Value { get; set; } //ConvenienceFunction 
  
    };
    
    /// Interface for string-type commands that require simple GET and Set
    ///  array [] accessors to modify
    public interface IStringValue 
    {
        /// <summary>
        /// Used by commands whose payload is text rather than a number.
        /// </summary>
        string StringValue { get; set; } }

    public interface IStringCommand : IDigitoolCommand, IStringValue { }

    
}
