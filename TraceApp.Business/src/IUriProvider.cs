/*
 * Supplies a single Uri on request through GetUri.
 */
using System;

namespace TraceApp.Business
{
    public interface IUriProvider
    {
        Uri GetUri();
    }
}
