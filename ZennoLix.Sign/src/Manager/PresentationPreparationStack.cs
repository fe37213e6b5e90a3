/*
 * Keeps one concurrent stack per PrepareStackType and hands out items across them by priority. Pop
 * tries the stacks in the dictionary's enumeration order and returns the first item it finds, or
 * null when all of them are empty. Within one stack, the presentation pushed last comes out first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager
{
    class PresentationPreparationStack
    {
        private Dictionary<PrepareStackType, ConcurrentStack<Object>> _priorityStack = new Dictionary<PrepareStackType, ConcurrentStack<object>>();

        public PresentationPreparationStack()
        {
            // Every enum value gets a stack, so Clear and Push only do nothing for values outside
            // the enum.
            foreach (PrepareStackType type in Enum.GetValues(typeof(PrepareStackType)))
            {
                _priorityStack.Add(type, new ConcurrentStack<object>());
            }
        }

        public void Clear(PrepareStackType type)
        {
            if (_priorityStack.ContainsKey(type))
            {
                _priorityStack[type].Clear();
            }
        }
        public void Push(PrepareStackType type, Presentation p)
        {
            if (_priorityStack.ContainsKey(type))
            {
                _priorityStack[type].Push(p);
            }
        }
        public Object Pop()
        {
            foreach (var kv in _priorityStack)
            {
                Object item = null;
                if (kv.Value.TryPop(out item))
                {
                    return item;
                }
            }

            return null;
        }
    }
}
