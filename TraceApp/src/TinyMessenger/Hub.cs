/*
 * In-process publish/subscribe. Subscribe stores a type and handler pair under a lock and returns
 * a token. Unsubscribe removes pairs by that token. Publish picks every pair whose type the
 * message is an instance of and hands each to the shared default proxy. The list is read and
 * changed only inside the lock, and delivery happens outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TinyMessenger
{
    /// <summary>
    /// Keeps the subscriptions by message type and delivers each published message to those of
    /// its type, through the default proxy.
    /// </summary>
    public class TinyMessengerHub : ITinyMessengerHub
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Kept in subscription order, which is the order Publish delivers in. Subscribing the same
        /// handler twice adds two entries, so it runs twice.
        /// </summary>
        private readonly List<(Type MessageType, ITinyMessageSubscription Subscription)> _subscriptions = new List<(Type, ITinyMessageSubscription)>();

        public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage
        {
            if (deliveryAction == null)
            {
                throw new ArgumentNullException(nameof(deliveryAction));
            }

            var token = new TinyMessageSubscriptionToken(this, typeof(TMessage));
            lock (_lock)
            {
                _subscriptions.Add((typeof(TMessage), new Subscription<TMessage>(token, deliveryAction)));
            }

            return token;
        }

        public void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage
        {
            lock (_lock)
            {
                // Matches on the token alone; the type argument plays no part, and an unknown
                // token removes nothing.
                _subscriptions.RemoveAll(x => x.Subscription.SubscriptionToken == subscriptionToken);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            List<ITinyMessageSubscription> targets;
            lock (_lock)
            {
                // IsInstanceOfType lets a subscriber to a base type or interface also receive
                // derived messages; for example, one subscribed to ITinyMessage gets
                // LanguageChangedMessage. The snapshot lets handlers subscribe or unsubscribe
                // during delivery without changing the list being walked.
                targets = _subscriptions.Where(x => x.MessageType.IsInstanceOfType(message)).Select(x => x.Subscription).ToList();
            }

            foreach (var subscription in targets)
            {
                DefaultTinyMessageProxy.Instance.Deliver(message, subscription);
            }
        }

        public Task PublishAsync<TMessage>(TMessage message) where TMessage : class, ITinyMessage
        {
            return Task.Run(() => Publish(message));
        }

        private class Subscription<TMessage> : ITinyMessageSubscription where TMessage : class, ITinyMessage
        {
            private readonly Action<TMessage> _deliveryAction;

            public Subscription(TinyMessageSubscriptionToken token, Action<TMessage> deliveryAction)
            {
                SubscriptionToken = token;
                _deliveryAction = deliveryAction;
            }

            public TinyMessageSubscriptionToken SubscriptionToken { get; }

            public void Deliver(ITinyMessage message)
            {
                _deliveryAction((TMessage)message);
            }
        }
    }
}
