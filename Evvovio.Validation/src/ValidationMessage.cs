using System;
using Evvovio.Metadata;

namespace Evvovio.Validation;

/// <summary>
/// Represents a validation message.
/// </summary>
public class ValidationMessage
  {
  /// <summary>
  /// Initializes a new instance of the <see cref="ValidationMessage"/> class.
  /// </summary>
  /// <param name="level"> The validation level. </param>
  /// <param name="message"> The message text. </param>
  /// <param name="member"> The member name. </param>
  public ValidationMessage(ValidationLevel level, string message, string member = null)
    {
    this.Level = level;
    this.Message = message;
    this.Member = member;
    }

  /// <summary>
  /// Gets or sets the validation level.
  /// </summary>
  public ValidationLevel Level { get; set; }

  /// <summary>
  /// Gets or sets the message text.
  /// </summary>
  public string Message { get; set; }

  /// <summary>
  /// Gets or sets the member name.
  /// </summary>
  public string Member { get; set; }

  /// <summary>
  /// Compares whenever <paramref name="obj"/> is a equals to the current instance.
  /// </summary>
  /// <param name="obj"> The object to compare with the current instance. </param>
  /// <returns> Value indicating whenever <paramref name="obj"/> is equal to the current instance. </returns>
  public override bool Equals(object obj)
    {
    var result = false;
    if (obj is ValidationMessage msg)
      {
      // Members compared here, Level, Message and Member, are the ones GetHashCode mixes, keeping
      // equal messages equal in hash sets for de-duplication.
      result = this.Message == msg.Message && this.Member == msg.Member && this.Level == msg.Level;
      }

    return result;
    }

  /// <summary>
  /// Returns the hash code of the current instance.
  /// </summary>
  /// <returns> The hash code. </returns>
  public override int GetHashCode()
    {
    //// Input message should not be null
    var hashCode = this.Level.GetHashCode() ^ this.Message.GetHashCode(StringComparison.Ordinal);
    // Member may be null, which adds nothing to the hash.
    if (this.Member != null)
      {
      hashCode ^= this.Member.GetHashCode(StringComparison.Ordinal);
      }

    return hashCode;
    }
  }
