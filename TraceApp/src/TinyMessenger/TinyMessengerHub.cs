using System;
using System.Linq;
using System.Reflection;

namespace TinyMessenger
{
    /// <summary>
    /// Base class for messages that keeps a weak reference to the sender.
    /// </summary>
    public abstract class TinyMessageBase : ITinyMessage
    {
        /// <summary>
        /// Sender of the message.
        /// </summary>
        private WeakReference _Sender;

        /// <summary>
        /// Returns null once the sender has been garbage collected, so callers must handle null
        /// even though the constructor rejects it.
        /// </summary>
        public object Sender
        {
            get
            {
                if (_Sender != null)
                {
                    return _Sender.Target;
                }

                return null;
            }
        }

        public TinyMessageBase(object sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            // A weak reference lets a message outlive its sender without keeping the sender alive.
            _Sender = new WeakReference(sender);
        }
    }

    /// <summary>
    /// Simple message representing a message.
    /// </summary>
    /// <typeparam name="TContent"></typeparam>
    public class GenericTinyMessage<TContent> : TinyMessageBase
    {
        /// <summary>
        /// Content stored by the message.
        /// </summary>
        public TContent Content { get; protected set; }

        public GenericTinyMessage(object sender, TContent content)
            : base(sender)
        {
            this.Content = content;
        }
    }

    /// <summary>
    /// Cancellable message.
    /// </summary>
    /// <typeparam name="TContent"></typeparam>
    public class CancellableGenericTinyMessage<TContent> : TinyMessageBase
    {
        /// <summary>
        /// Action passed to the constructor of the message to allow cancelling.
        /// </summary>
        public Action Cancel { get; protected set; }

        /// <summary>
        /// Content stored by the message.
        /// </summary>
        public TContent Content { get; protected set; }

        public CancellableGenericTinyMessage(object sender, TContent content, Action cancelAction)
            : base(sender)
        {
            // Cancel is always non-null, so handlers can call it without checking.
            if (cancelAction == null)
            {
                throw new ArgumentNullException("cancelAction");
            }

            this.Content = content;
            this.Cancel = cancelAction;
        }
    }

    /// <summary>
    /// Holds a subscription to a message.
    /// </summary>
    public sealed class TinyMessageSubscriptionToken : IDisposable
    {
        /// <summary>
        /// Hub with which the subscription was registered.
        /// </summary>
        private WeakReference _Hub;

        /// <summary>
        /// Type of message
        /// </summary>
        private Type _MessageType;

        /// <summary>
        /// Has the instance been disposed of?
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// The hub is held weakly so an outstanding token does not keep the hub alive. The message
        /// type is stored because unsubscribing needs it as a generic argument.
        /// </summary>
        public TinyMessageSubscriptionToken(ITinyMessengerHub hub, Type messageType)
        {
            if (hub == null)
            {
                throw new ArgumentNullException("hub");
            }

            _Hub = new WeakReference(hub);

            _MessageType = messageType;
        }

        public void Dispose()
        {
            // Set before unsubscribing, so the token reads as disposed even when the hub is gone
            // or no Unsubscribe method is found.
            this.Disposed = true;

            // If the hub has been collected there is nothing to unsubscribe from, and Dispose just
            // marks the token.
            if (_Hub.IsAlive && _Hub.Target is ITinyMessengerHub hub)
            {
                // The message type is only known at run time, so the generic Unsubscribe method is
                // found by reflection and closed over that type.
                var unsubscribeMethod = typeof(ITinyMessengerHub).GetTypeInfo().DeclaredMethods
                    .FirstOrDefault(method => method.Name == "Unsubscribe" && method.IsGenericMethodDefinition);
                if (unsubscribeMethod != null)
                {
                    unsubscribeMethod.MakeGenericMethod(_MessageType).Invoke(hub, new object[] { this });
                }
            }

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Message proxy definition.
    /// 
    /// If no message proxy is defined, the default implementation will be used.
    /// </summary>
    public sealed class DefaultTinyMessageProxy : ITinyMessageProxy
    {
        private static readonly DefaultTinyMessageProxy _Instance;

        /// <summary>
        /// Static constructor to ensure that the singleton is instantiated.
        /// 
        /// Guarantees that no concurrency issues occur.
        /// </summary>
        static DefaultTinyMessageProxy()
        {
            // Created once in the static constructor, which the runtime runs a single time before
            // first use.
            _Instance = new DefaultTinyMessageProxy();
        }

        /// <summary>
        /// Single ton instance of the message proxy.
        /// </summary>
        public static DefaultTinyMessageProxy Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Private constructor to prevent instantiation from outside the class.
        /// </summary>
        private DefaultTinyMessageProxy()
        {
        }

        /// <summary>
        /// Deliver the message to the subscription's action.
        /// </summary>
        /// <param name="message">Message to deliver.</param>
        /// <param name="subscription">The subscription containing the action to deliver the message to.</param>
        public void Deliver(ITinyMessage message, ITinyMessageSubscription subscription)
        {
            // Delivers right away on the calling thread, with no extra handling around the call.
            subscription.Deliver(message);
        }
    }

    /// <summary>
    /// Used in strict mode to denote a problem with adding a subscription to a message.
    /// </summary>
    public class TinyMessengerSubscriptionException : Exception
    {
        /// <summary>
        /// Formats as "Unable to add subscription for &lt;type&gt; : &lt;reason&gt;".
        /// </summary>
        private const string ERROR_TEXT = "Unable to add subscription for {0} : {1}";

        public TinyMessengerSubscriptionException(Type messageType, string reason)
            : base(string.Format(ERROR_TEXT, messageType, reason))
        {
        }

        public TinyMessengerSubscriptionException(Type messageType, string reason, Exception innerException)
            : base(string.Format(ERROR_TEXT, messageType, reason), innerException)
        {
        }
    }
}
