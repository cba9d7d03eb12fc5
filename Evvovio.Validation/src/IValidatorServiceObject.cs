using System.ComponentModel;

namespace Evvovio.Validation;

/// <summary>
/// An item that reports its errors through a validator service.
/// </summary>
public interface IValidatorServiceObject : INotifyDataErrorInfo
  {
  IValidatorService ValidatorService { get; set; }
  }
