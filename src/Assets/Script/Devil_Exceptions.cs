/*
 * Declares six exception types for signalling failures by kind. Each type adds no members beyond
 * the standard constructor set: parameterless, message, message with inner exception, and a
 * protected serialization constructor. Five derive directly from System.Exception, so callers can
 * catch them individually or through a general Exception handler.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;

#region /* 팩토리 건물 예외 */
public class NotDefinedProductException : System.Exception
{
    public NotDefinedProductException() { }
    public NotDefinedProductException(string message) 
        : base(message) { }
    /// <summary>
    /// Keeps the lower-level exception as InnerException, so the original cause and its stack stay
    /// reachable after rethrowing as this type.
    /// </summary>
    public NotDefinedProductException(string message, System.Exception inner) 
        : base(message, inner) { }
    /// <summary>
    /// Serialization constructor taking the SerializationInfo and StreamingContext pair that a
    /// formatter supplies when rebuilding the exception.
    /// </summary>
    protected NotDefinedProductException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}
#endregion

public class DataMalformedException : System.Exception
{
    public DataMalformedException() { }
    public DataMalformedException(string message) 
        : base(message) { }
    public DataMalformedException(string message, System.Exception inner) 
        : base(message, inner) { }
    protected DataMalformedException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}

public class NotDefinedItemException : System.Exception
{
    public NotDefinedItemException() { }
    public NotDefinedItemException(string message) 
        : base(message) { }
    public NotDefinedItemException(string message, System.Exception inner) 
        : base(message, inner) { }
    protected NotDefinedItemException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}

public class JsonParsingException : System.Exception
{
    public JsonParsingException() { }
    public JsonParsingException(string message) 
        : base(message) { }
    public JsonParsingException(string message, System.Exception inner) 
        : base(message, inner) { }
    protected JsonParsingException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}

public class NotDefinedQuestException : System.Exception
{
    public NotDefinedQuestException() { }
    public NotDefinedQuestException(string message) 
        : base(message) { }
    public NotDefinedQuestException(string message, System.Exception inner) 
        : base(message, inner) { }
    protected NotDefinedQuestException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}

/// <summary>
/// Derives from NullReferenceException rather than Exception, so any catch block written for
/// NullReferenceException also catches this type.
/// </summary>
public class NotDefineMaxLevelException : System.NullReferenceException
{
    public NotDefineMaxLevelException() { }
    public NotDefineMaxLevelException(string message) 
        : base(message) { }
    public NotDefineMaxLevelException(string message, System.Exception inner) 
        : base(message, inner) { }
    protected NotDefineMaxLevelException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) { }
}
