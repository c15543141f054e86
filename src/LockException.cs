/*
 * Exception whose message puts the given details after a "Details:" prefix.
 */
using System;

[Serializable]
public class LockException : Exception
{
    public LockException() {}
    public LockException(string details) : base(String.Format("Details: {0}", details))
    {}
}
