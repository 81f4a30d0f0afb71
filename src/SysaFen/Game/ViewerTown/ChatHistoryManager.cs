/*
 * Keeps a bounded history of chat lines per viewer in static storage shared by the whole process,
 * with a timestamp on each line. It notifies listeners through OnHistoryChanged whenever a
 * viewer's history grows. Histories are returned as list copies or as one formatted string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class ChatHistoryManager : MonoBehaviour
    {
        public struct ChatMessage
        {
            public DateTime dateTime;
            public string message;
        }

        public static event Action<Viewer> OnHistoryChanged = delegate { };

        private static Dictionary<Viewer, Queue<ChatMessage>> chatHistories = new Dictionary<Viewer, Queue<ChatMessage>>();
        private static uint messageLimit = 15;

        public static void AddMessage(Viewer viewer, string message)
        {
            ChatMessage newMessage = new ChatMessage()
            {
                dateTime = DateTime.Now,
                message = message
            };

            Queue<ChatMessage> chatHistory = null;

            if (!chatHistories.TryGetValue(viewer, out chatHistory))
            {
                chatHistory = new Queue<ChatMessage>();
                chatHistories.Add(viewer, chatHistory);
            }

            // At the limit the oldest message is dropped before the new one is added, so a history
            // never exceeds 15 entries.
            if(chatHistory.Count >= messageLimit)
            {
                chatHistory.Dequeue();
            }

            chatHistory.Enqueue(newMessage);

            OnHistoryChanged.Invoke(viewer);
        }

        public static List<ChatMessage> GetChatHistoryFromViewer(Viewer viewer)
        {
            if(chatHistories.TryGetValue(viewer, out Queue<ChatMessage> messages))
            {
                // A copy in oldest-first order; changes to it do not affect the stored queue.
                return messages.ToList();
            }

            return new List<ChatMessage>();
        }

        internal static string GetChatHistoryAsStringFromViewer(Viewer viewer, bool descendent = true)
        {
            if(chatHistories.TryGetValue(viewer, out Queue<ChatMessage> messages))
            {
                string builder = "";

                foreach(var message in messages)
                {
                    // Descending prepends each line, so the newest comes first: messages A then B
                    // give "[time B] B\n[time A] A". TrimEnd drops the newline left at the end by
                    // either ordering.
                    if(descendent)
                    {
                        builder = ("[" + message.dateTime.ToShortTimeString() + "] " + message.message +
                            "\n" + builder);
                    }
                    else
                    {
                        builder += ("[" + message.dateTime.ToShortTimeString() + "] " + message.message + "\n");
                    }
                }

                return builder.TrimEnd('\n');
            }

            // Empty string when the viewer has never chatted.
            return "";
        }
    }
}
