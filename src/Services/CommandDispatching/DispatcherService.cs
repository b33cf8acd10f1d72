/*
 * Routes named commands to ICommandDispatch handlers held in one dictionary keyed by command name.
 * A name must be registered with RegisterDispatcher before it can be dispatched. DispatchAsync
 * throws when the name is unknown or its handler does not support async. Dispatch does nothing for
 * an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Act.Outlook.API.Services.CommandDispatching
{
	public class DispatcherService : IDispatcherService
	{
		private Dictionary<string, ICommandDispatch> _dispatchers;

		public DispatcherService()
		{
			_dispatchers = new Dictionary<string, ICommandDispatch>();
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate name, so each command name can be registered only
		/// once.
		/// </summary>
		public void RegisterDispatcher(string commandName, ICommandDispatch dispatcher)
		{
			_dispatchers.Add(commandName, dispatcher);

		}

		public bool CanDispatchAsync(string commandName)
		{
			return _dispatchers.ContainsKey(commandName) &&
				   _dispatchers[commandName].CanDispatchAsync;
		}

		public async Task DispatchAsync(string commandName, DispatchContext context)
		{
			if (CanDispatchAsync(commandName))
			{
				await _dispatchers[commandName].DispatchAsync(context);
			}
			else
			{
				throw new Exception("Command cannot be executed async");
			}
		}
		/// <summary>
		/// Unlike DispatchAsync, this ignores the handler's CanDispatchAsync flag.
		/// </summary>
		public void Dispatch(string commandName, DispatchContext context)
		{
			if (_dispatchers.TryGetValue(commandName, out ICommandDispatch commandDispatcher))
			{
				commandDispatcher.Dispatch(context);
			}
		}
	}
}
