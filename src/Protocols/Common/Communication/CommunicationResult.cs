/*
 * Holds either a value or a CommunicationError and counts as success exactly when the error is
 * null; a failure's Value is the type's default.
 */
namespace MViewer.Protocols.Common.Communication;

public sealed class CommunicationResult<T>
{
    private CommunicationResult(T value, CommunicationError? error)
    {
        Value = value;
        Error = error;
    }

    public T Value { get; }

    public CommunicationError? Error { get; }

    public bool IsSuccess => Error is null;

    public static CommunicationResult<T> Success(T value) => new(value, null);

    public static CommunicationResult<T> Failure(CommunicationError error)
        => new(default!, error ?? throw new ArgumentNullException(nameof(error)));

    /// <summary>
    /// Lets a method returning this type simply return an error.
    /// </summary>
    public static implicit operator CommunicationResult<T>(CommunicationError error) => Failure(error);
}
