/*
 * Declares a callback type that receives a single response string.
 */
using System;

namespace RemoteManagement
{
    public delegate void delReturnResponse(String response);
}
