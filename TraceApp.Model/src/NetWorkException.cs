/*
 * Defines exception types for network, HTTP status, disabled user and session key failures.
 * NetWorkException records the operation, verb, status code, reason phrase and body, and its three
 * subclasses fix the status code to 500, 401 or 304. UserDisabledExeption carries only a
 * connection flag, and NoNetWorkException carries nothing beyond its type.
 */
using System;
using System.Text;

namespace TraceApp.Model
{
    public class UserDisabledExeption : Exception
    {
        public UserDisabledExeption(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; set; }
    }

    public class NoNetWorkException : Exception
    {
        public NoNetWorkException()
        {

        }
    }

    public class NetWorkException : Exception
    {
        /// <summary>
        /// None of these values reaches the base Exception, so Message keeps the default text, and
        /// the details appear only in the properties and in ToString.
        /// </summary>
        public NetWorkException(string operation, string verb, int statusCode, string reasonPhrase, string body)
        {
            StatusCode = statusCode;
            Operation = operation;
            Verb = verb;
            ReasonPhrase = reasonPhrase;
            Body = body;
        }

        public int StatusCode { get; set; }
        public string Operation { get; set; }
        public string Verb { get; set; }
        public string ReasonPhrase { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Writes one labelled line per property, then the base text with the type name, message
        /// and stack trace; a null property prints as nothing after its label.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("Operation : " + Operation);
            builder.AppendLine("Verb : " + Verb);
            builder.AppendLine($"StatusCode : {StatusCode}");
            builder.AppendLine("ReasonPhrase : " + ReasonPhrase);
            builder.AppendLine("Body : " + Body);
            builder.Append(base.ToString());
            return builder.ToString();
        }
    }

    /// <summary>
    /// Each subclass fixes the status code. A catch for one of them must come before any catch for
    /// NetWorkException, or C# rejects the later clause.
    /// </summary>
    public class InternalServerException : NetWorkException
    {
        public InternalServerException(string operation, string verb, string reasonPhrase, string body) : base(operation, verb, 500, reasonPhrase, body)
        { }
    }

    public class UnauthorizedException : NetWorkException
    {
        public UnauthorizedException(string operation, string verb, string reasonPhrase, string body) : base(operation, verb, 401, reasonPhrase, body)
        { }
    }

    public class DataNotModifiedException : NetWorkException
    {
        public DataNotModifiedException(string operation, string verb, string reasonPhrase, string body) : base(operation, verb, 304, reasonPhrase, body)
        { }
    }

    public class SessionStateKeyNotFoundException : Exception
    {
        public SessionStateKeyNotFoundException(string message) : base(message)
        { }
    }
}
