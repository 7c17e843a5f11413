/*
 * Process-wide registry that maps a type to one service object, reached through a lazily created
 * singleton. Services are keyed by the generic type argument used at registration, so a service
 * registered as an interface must be fetched with that same interface. Reset drops every
 * registration and the singleton, and the next Instance access builds a fresh one.
 */
using System;
using System.Collections.Concurrent;

namespace MatchLogic.Utils
{
    public class ServiceLocator
    {
        private static readonly object _lock = new object();
        private static ServiceLocator _instance;
        private readonly ConcurrentDictionary<Type, object> _services;

        private ServiceLocator()
        {
            _services = new ConcurrentDictionary<Type, object>();
        }

        public static ServiceLocator Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while the instance is still null.
                // The second check stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new ServiceLocator();
                    }
                }

                return _instance;
            }
        }

        public void RegisterService<T>(T service)
        {
            // Registering the same type again replaces the earlier service.
            _services[typeof(T)] = service;
        }

        public void UnregisterService<T>()
        {
            if (TryGetService(out T _))
            {
                _services.TryRemove(typeof(T), out _);
            }
        }

        public T GetService<T>()
        {
            if (_services.TryGetValue(typeof(T), out var service))
            {
                return (T)service;
            }

            // Unlike TryGetService, a missing type throws instead of returning a default.
            throw new InvalidOperationException($"No service registered for type {typeof(T)}");
        }
        
        public bool TryGetService<T>(out T service)
        {
            // A stored null fails the type test, so it is reported as not found.
            if (_services.TryGetValue(typeof(T), out var rawService) && rawService is T typedService)
            {
                service = typedService;
                return true;
            }

            service = default;
            return false;
        }

        public void Reset()
        {
            _services.Clear();
            // Code that kept a reference to the old instance still holds its now-empty dictionary.
            _instance = null;
        }
    }
}
