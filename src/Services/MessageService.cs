/*
 * Keeps an in-memory list of messages in step with the message repository and raises events when
 * that list changes. Repository additions are inserted at the front. A repository-wide update
 * rebuilds the list from All().
 */
using CalmeRel.Models.API;
using CalmeRel.Models;
using CalmeRel.Repositories;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Generic;
using System.Linq;

namespace CalmeRel.Services
{
	public class MessageService : IMessageService
	{
		private readonly IMessageRepository _messageRepository;

		public List<Message> Messages { get; private set; } = new List<Message>();
		public event Action<Message> OnMessageAdded;
		public event Action OnCollectionUpdated;

		public MessageService()
        {
			_messageRepository = App.ServiceProvider.GetService<IMessageRepository>();
			_messageRepository.OnCollectionUpdated += MessageRepository_OnCollectionUpdated;
			_messageRepository.OnEntityStateChanged += MessageRepository_OnEntityStateChanged;
		}

		private void MessageRepository_OnCollectionUpdated()
        {
			ReInitialize();
		}

		private void MessageRepository_OnEntityStateChanged(NotifyDataChanged<Message> notifyData)
        {
			if (notifyData.State == DataChangeState.Added)
			{
				// Index 0 keeps the newest message first.
				Messages.Insert(0, notifyData.Item);

				OnMessageAdded?.Invoke(notifyData.Item);
			}
		}

		public void ReInitialize()
        {
			Messages.Clear();

			var messages = _messageRepository.All().ToList();

			foreach (var message in messages)
			{
				Messages.Add(message);
			}

			OnCollectionUpdated?.Invoke();
		}

		public void DeleteMessage(long? messageId)
		{
			var message = Messages.FirstOrDefault(m => m.Id == messageId);
			if (message != null) Messages.Remove(message);

			// notifyCollectionUpdated is false so the repository does not fire
			// OnCollectionUpdated, which would rebuild the whole list through ReInitialize. This
			// service raises its own event once instead.
			_messageRepository.Delete(messageId, notifyCollectionUpdated: false);

			OnCollectionUpdated?.Invoke();
		}

		public void SetRead(long? messageId)
		{
			// The message is read from the repository, not from Messages.
			var message = _messageRepository.FindById(messageId);
			message.IsRead = true;

			_messageRepository.Update(message, true);

			OnCollectionUpdated?.Invoke();
		}
	}
}
