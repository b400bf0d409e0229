/*
 * Retry-policy error detection: only an InternalServerException is reported as transient, so only
 * that error is retried.
 */
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using System;
using TraceApp.Model;

namespace TraceApp.DAL.RetryStrategies
{
    public class InternalErrorStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex)
        {
            return (ex is InternalServerException);
        }
    }
}
