using System.Runtime.CompilerServices;

namespace MViewer
{
    /// <summary>
    /// A grouping key that compares the wrapped object by reference: queued entries of the same
    /// Parameter instance fall into one group even when Parameter overrides Equals.
    /// </summary>
    public readonly struct RefenceEqutality<T> : IEquatable<RefenceEqutality<T>> where T : class
    {
        public RefenceEqutality(T value) => Value = value;

        public T Value { get; }

        public bool Equals(RefenceEqutality<T> other) => ReferenceEquals(Value, other.Value);

        public override bool Equals(object obj) => obj is RefenceEqutality<T> other && Equals(other);

        public override int GetHashCode() => Value == null ? 0 : RuntimeHelpers.GetHashCode(Value);
    }
}
