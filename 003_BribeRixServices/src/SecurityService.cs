/*
 * Turns a JWT token into its checked payload and that payload into a claims principal.
 * PayloadFromJWTToken reads the payload without verification to find the client, checks expiry and
 * client, and looks up the client's API key. It then decodes the token with a key derived from
 * that credential. PrincipleFromJWTPayload takes the resulting JSON and maps roles, client and id
 * onto claims.
 */
using BribeRix.Models;
using Jose;
using Newtonsoft.Json;
using System;
using Autofac.Extras.DynamicProxy;
using BribeRix.Services.Interceptors;
using System.Security.Principal;
using System.Security.Claims;
using System.Text;

namespace BribeRix.Services
{
    [Intercept(typeof(InvocationLogger))]
    public class SecurityService : ISecurityService
    {
        protected IAPIKeyService APIKeyService;

        public SecurityService(IAPIKeyService APIKeyService)
        {
            this.APIKeyService = APIKeyService;
        }


        public IPrincipal PrincipleFromJWTPayload(string json)
        {
            var definition = new { role = new[] { "" }, id = 0, client = "" };
            var token = JsonConvert.DeserializeAnonymousType(json, definition);
            
            // Giving an authentication type marks the identity as authenticated.
            var rolesClaims = new ClaimsIdentity("JWT");

            // Each role string becomes a separate "role" claim.
            foreach (string s in token.role)
            {
                rolesClaims.AddClaim(new Claim("role", s));
            }

            rolesClaims.AddClaim(new Claim("client", token.client));
            rolesClaims.AddClaim(new Claim("userid", token.id.ToString()));

            return new ClaimsPrincipal(rolesClaims);
        }


        public string PayloadFromJWTToken(string token)
        {
            // This read does not check the signature; it only finds the client whose key verifies
            // the token below.
            var payload = Jose.JWT.Payload(token);
            var definition = new { role = new[] { "" }, client = "", id = 0, expire = "" };
            var deserializedPayload = JsonConvert.DeserializeAnonymousType(payload, definition);
            
            string client = deserializedPayload.client;
            // The expiry string must parse as a date, otherwise FormatException is thrown, and it
            // is compared in UTC.
            DateTime expire = DateTimeOffset.Parse(deserializedPayload.expire).UtcDateTime;

            // An expiry equal to the current time already counts as expired.
            if (expire <= DateTime.UtcNow)
            {
                throw new Exception($"The authorization token is expired {expire.ToString()}");
            }

            if (string.IsNullOrWhiteSpace(client))
            {
                throw new Exception($"The token is missing the client.");
            }

            var key = APIKeyService.FindAPIKeyByClientName(client);

            if (key is null)
            {
                throw new Exception($"The APIKey client name {client} does not exist.");
            }

            // The key bytes are the UTF-8 form of the credential's upper-cased text; Decode checks
            // the signature and returns the payload JSON.
            return Jose.JWT.Decode(token, Encoding.UTF8.GetBytes(key.Credential.ToString().ToUpper()));
        }
    }
}
