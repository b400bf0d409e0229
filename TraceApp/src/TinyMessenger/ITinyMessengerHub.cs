using System;
using System.Threading.Tasks;

namespace TinyMessenger
{
    /// <summary>
    /// A message sent through the hub.
    /// </summary>
    public interface ITinyMessage
    {
        object Sender { get; }
    }

    /// <summary>
    /// One subscriber's handler for one message type.
    /// </summary>
    public interface ITinyMessageSubscription
    {
        TinyMessageSubscriptionToken SubscriptionToken { get; }

        void Deliver(ITinyMessage message);
    }

    /// <summary>
    /// Hands a message to a subscription (on the calling thread, or elsewhere).
    /// </summary>
    public interface ITinyMessageProxy
    {
        void Deliver(ITinyMessage message, ITinyMessageSubscription subscription);
    }

    /// <summary>
    /// Publish/subscribe between view models that don't know each other.
    /// </summary>
    public interface ITinyMessengerHub
    {
        TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage;

        void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage;

        void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage;

        Task PublishAsync<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
    }
}
