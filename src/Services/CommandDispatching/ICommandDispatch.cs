using System.Threading.Tasks;

namespace Act.Outlook.API.Services.CommandDispatching
{
	/// <summary>
	/// One command's handler. The add-in registers its commands with the dispatcher service.
	/// </summary>
	public interface ICommandDispatch
	{
		bool CanDispatchAsync { get; }
		Task DispatchAsync(DispatchContext context);
		void Dispatch(DispatchContext context);
	}
}
