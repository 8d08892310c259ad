/*
 * Keeps a Messages list that ReInitialize resets. DeleteMessage and SetRead act on a single
 * message by nullable id, and events report a single added message or any change to the
 * collection.
 */
using CalmeRel.Models.API;
using CalmeRel.Repositories;

using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace CalmeRel.Services
{
    public interface IMessageService
    {
        void ReInitialize();
        event Action<Message> OnMessageAdded;
        event Action OnCollectionUpdated;

        List<Message> Messages { get; }
        void DeleteMessage(long? messageId);
        void SetRead(long? messageId);
    }
}
