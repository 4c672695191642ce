/*
 * Registered as Web API's exception handler; it leaves context.Result unset, so it produces no
 * response of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.ExceptionHandling;

namespace RestApi
{
    public class HelixHubException : IExceptionHandler
    {
        public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult<object>(null);
        }
    }
}
