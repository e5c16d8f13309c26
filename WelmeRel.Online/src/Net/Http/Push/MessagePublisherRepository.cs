/*
 * Discovers every MessagePublisher subtype through TypeCollection on first use, loads one instance
 * of each with TypeManager and keys them by FullName. All lookups go through that single
 * container. A publisher that fails to load is logged and skipped, and when two share a FullName
 * the one loaded later wins. PushPublisherFactory returns the first registered publisher of type T
 * and stops it on release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Reflection;
using NLog;
using Privitix.Profiling;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Http.Push
{
	public static class MessagePublisherRepository
	{
		private class PublisherContainer
		{
			private Dictionary<String, MessagePublisher> m_diPublishers = null;

			internal PublisherContainer()
			{
				try
				{
					if (m_diPublishers == null)
					{
						m_diPublishers = new Dictionary<String, MessagePublisher>();

						TypeCollection tc = new TypeCollection();
						tc.LoadByBaseType(typeof(MessagePublisher));

						foreach (LoadableType lt in tc)
						{
							try
							{
								MessagePublisher publisher = TypeManager.Load(lt, true) as MessagePublisher;

								if (publisher != null)
									m_diPublishers[publisher.FullName] = publisher;
							}
							catch (Exception ex)
							{
								m_nlog.ErrorException(ex.GetType().ToString(), ex);
							}
						}
					}
				}
				catch
				{
					// The constructor rethrows, so m_container stays null and the next call tries
					// discovery again.
					m_diPublishers = null;
					throw;
				}
			}

			internal MessagePublisher GetPublisher(String fullName)
			{
				MessagePublisher publisher = null;

				// An unknown name is logged and yields null.
				if (m_diPublishers.ContainsKey(fullName))
				{
					publisher = m_diPublishers[fullName];
				}
				else
				{
					m_nlog.Error("Unknown push MessagePublisher: " + fullName);
				}

				return publisher;
			}

			internal T GetPublisher<T>() where T : MessagePublisher
			{
				foreach (MessagePublisher p in m_diPublishers.Values)
				{
					if (p is T)
					{
						return (T)p;
					}
				}

				// T is a class, so this returns null when no publisher matches.
				return default(T);
			}

			internal IEnumerable<MessagePublisher> GetAll()
			{
				// The iterator reads the live dictionary lazily as the caller enumerates.
				foreach (MessagePublisher p in m_diPublishers.Values)
				{
					yield return p;
				}
			}
		}

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		private static PublisherContainer m_container = null;

		private static PublisherContainer GetInstance()
		{
			if (m_container == null)
			{
				// The container, and with it every publisher instance, is created on the first
				// call.
				m_container = new PublisherContainer();
			}

			return m_container;
		}

		public static MessagePublisher GetPublisher(string fullName)
		{
			return GetInstance().GetPublisher(fullName);
		}

		public static T GetPublisher<T>() where T : MessagePublisher
		{
			return GetInstance().GetPublisher<T>();
		}

		public static IEnumerable<MessagePublisher> GetAll()
		{
			return GetInstance().GetAll();
		}
	}


	public class PushPublisherFactory<T> : IPushPublisherFactory<T> where T : class, IPushPublisher
	{
		public T Create()
		{
			// Returns the first match in dictionary enumeration order, or null if no publisher is
			// a T.
			return MessagePublisherRepository.GetAll().FirstOrDefault(publisher => publisher as T != null) as T;
		}

		public void Release(T pushPublisher)
		{
			// Release only stops the publisher; it stays registered in the repository.
			pushPublisher.Stop();
		}
	}
}
