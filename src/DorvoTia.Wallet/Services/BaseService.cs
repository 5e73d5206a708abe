/*
 * Runs an asynchronous web operation in a bounded retry loop, with one overload that returns a
 * value and one that does not. Each pass counts an attempt and runs the operation, and it leaves
 * on success. A WebException is rethrown once maxAttempts is reached, when no retry action is
 * given, or when the status is not ProtocolError. Otherwise the retry action is awaited and the
 * loop tries again. Exceptions of any other type pass straight through.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace DorvoTia.Wallet.Services
{
    public abstract class BaseService
    {
        public async Task<T> DoRequest<T>(Func<Task<T>> operation, Func<Task> retryAction, int maxAttempts = 3)
        {
            var attempts = 0;

            while(true)
            {
                try
                {
                    attempts++;
                    return await operation();
                }
                catch (WebException wex)
                {
                    // With maxAttempts = 3, the third failure is rethrown, so the retry action
                    // runs at most twice.
                    if (attempts == maxAttempts)
                    {
                        throw;
                    }

                    // ProtocolError means the server answered with an error status; timeouts and
                    // connection failures are rethrown at once without retrying.
                    if (retryAction != null && wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        await retryAction();
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public async Task DoRequest(Func<Task> operation, Func<Task> retryAction, int maxAttempts = 3)
        {
            var attempts = 0;

            while(true)
            {
                try
                {
                    attempts++;
                    await operation();
                    // The void overload has no return value to leave the loop on success, so this
                    // break is what ends it.
                    break;
                }
                catch (WebException wex)
                {
                    if (attempts == maxAttempts)
                    {
                        throw;
                    }

                    if (retryAction != null && wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        await retryAction();
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}
