/*
 * Maps command names to ICommandDispatch handlers and runs them synchronously or asynchronously.
 */
using System.Threading.Tasks;

namespace Act.Outlook.API.Services.CommandDispatching
{
	public interface IDispatcherService
	{
		void RegisterDispatcher(string commandName, ICommandDispatch dispatcher);
		bool CanDispatchAsync(string commandName);
		Task DispatchAsync(string commandName, DispatchContext context);
		void Dispatch(string commandName, DispatchContext context);
	}
}
