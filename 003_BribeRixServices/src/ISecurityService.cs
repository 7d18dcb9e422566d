/*
 * Declares two chained steps: getting a payload string from a JWT token, then building an
 * IPrincipal from that payload.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Jose;

namespace BribeRix.Services
{
    public interface ISecurityService
    {
        string PayloadFromJWTToken(string token);

        IPrincipal PrincipleFromJWTPayload(string payload);
    }
}
