/*
 * Builds WCF client bindings and endpoint addresses in code. CreateWCFConfigBasicHTTP returns a
 * BasicHttpBinding whose security follows the scheme of the given URL. CreateWCFConfigWSHTTP
 * builds a message-secured WSHttpBinding with username credentials and a reliable session, then
 * passes it through CreateCustomBindingWSHTTP to widen the allowed clock skew. Both set the same
 * timeouts, size limits and reader quotas, and both give the endpoint a fixed DNS identity.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security.Tokens;
using System.Text;

namespace DocExchange.Common
{
    public class WCFConfigurator
    {
        public static void CreateWCFConfigBasicHTTP(out BasicHttpBinding binding, out EndpointAddress endPoint, string url)
        {
            // The Transport mode given here is overwritten below once the URL scheme is known.
            binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);

            binding.CloseTimeout = TimeSpan.FromMinutes(1);
            binding.OpenTimeout = TimeSpan.FromMinutes(1);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            binding.SendTimeout = TimeSpan.FromMinutes(10);
            binding.BypassProxyOnLocal = false;
            binding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            // 524,288,000 bytes is 500 MiB of pooled buffers; the message cap below is 65,536,000
            // bytes, 62.5 MiB.
            binding.MaxBufferPoolSize = 524288000;
            binding.MaxReceivedMessageSize = 65536000;
            binding.MessageEncoding = WSMessageEncoding.Text;
            binding.TextEncoding = Encoding.UTF8;
            binding.UseDefaultWebProxy = true;
            binding.AllowCookies = false;

            binding.ReaderQuotas.MaxDepth = 32;
            // A single string element may hold up to 5,242,880 characters, while arrays stay at
            // 16,384 elements.
            binding.ReaderQuotas.MaxStringContentLength = 5242880;
            binding.ReaderQuotas.MaxArrayLength = 16384;
            binding.ReaderQuotas.MaxBytesPerRead = 4096;
            binding.ReaderQuotas.MaxNameTableCharCount = 16384;

            // An https URL keeps Transport (TLS) security; any other scheme, e.g. http, switches
            // to None. new Uri throws UriFormatException on a relative or malformed URL.
            binding.Security.Mode = new Uri(url).Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
            binding.Security.Transport.Realm = "";

            // The identity is the same DNS name whatever host the url names.
            DnsEndpointIdentity identity = new DnsEndpointIdentity("service.example");

            endPoint = new EndpointAddress(
                new Uri(url),
                identity);
        }

        public static void CreateWCFConfigWSHTTP(out Binding secureCustomBinding, out EndpointAddress endPoint)
        {
            // creating common binding params
            WSHttpBinding wsBinding = new WSHttpBinding(SecurityMode.Message, true);

            wsBinding.CloseTimeout = TimeSpan.FromMinutes(1);
            wsBinding.OpenTimeout = TimeSpan.FromMinutes(1);
            wsBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            wsBinding.SendTimeout = TimeSpan.FromMinutes(10);
            wsBinding.BypassProxyOnLocal = false;
            wsBinding.TransactionFlow = false;
            wsBinding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            wsBinding.MaxBufferPoolSize = 524288000;
            wsBinding.MaxReceivedMessageSize = 65536000;
            wsBinding.MessageEncoding = WSMessageEncoding.Text;
            wsBinding.TextEncoding = Encoding.UTF8;
            wsBinding.UseDefaultWebProxy = true;
            wsBinding.AllowCookies = false;

            wsBinding.ReaderQuotas.MaxDepth = 32;
            wsBinding.ReaderQuotas.MaxStringContentLength = 5242880;
            wsBinding.ReaderQuotas.MaxArrayLength = 16384;
            wsBinding.ReaderQuotas.MaxBytesPerRead = 4096;
            wsBinding.ReaderQuotas.MaxNameTableCharCount = 16384;

            wsBinding.ReliableSession.Ordered = true;
            // 1024 minutes is about 17 hours of allowed idleness before the reliable session is
            // dropped.
            wsBinding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(1024);
            wsBinding.ReliableSession.Enabled = true;

            wsBinding.Security.Mode = SecurityMode.Message;
            wsBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            wsBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
            wsBinding.Security.Transport.Realm = "";
            // UserName credentials mean callers fill in the user name and password on the client
            // before calling; NegotiateServiceCredential obtains the service credential during the
            // handshake.
            wsBinding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
            wsBinding.Security.Message.NegotiateServiceCredential = true;
            wsBinding.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;

            //Custom binding creation
            var clockSkew = new TimeSpan(1, 15, 0);
            secureCustomBinding = CreateCustomBindingWSHTTP(wsBinding, clockSkew);

            DnsEndpointIdentity identity = new DnsEndpointIdentity("service.example");
            
            // The address is fixed plain http, so protection comes from message security rather
            // than the transport.
            endPoint = new EndpointAddress(                 
                new Uri("http://cloud.example/DocExchange.WCFService.DocExchangeService.svc"),
                identity);
        }

        public static Binding CreateCustomBindingWSHTTP(WSHttpBinding standardBinding, TimeSpan clockSkew)
        {
            // Wrapping in a CustomBinding exposes the individual binding elements, whose
            // clock-skew settings the WSHttpBinding does not surface.
            var binding = new CustomBinding(standardBinding);

            // The standard binding must use message security with a security context, as the
            // WSHttpBinding built above does; otherwise Find returns null or the cast below
            // throws.
            var symmetricSecurityElement = binding.Elements.Find<SymmetricSecurityBindingElement>();
            symmetricSecurityElement.LocalClientSettings.MaxClockSkew = clockSkew;
            symmetricSecurityElement.LocalServiceSettings.MaxClockSkew = clockSkew;

            var communicationSecurityToken = (SecureConversationSecurityTokenParameters)symmetricSecurityElement.ProtectionTokenParameters;
            // The bootstrap element secures the initial token exchange; both it and the outer
            // element check timestamps, so each gets the same skew on client and service sides.
            var bootStrapSecurityElement = communicationSecurityToken.BootstrapSecurityBindingElement;
            bootStrapSecurityElement.LocalClientSettings.MaxClockSkew = clockSkew;
            bootStrapSecurityElement.LocalServiceSettings.MaxClockSkew = clockSkew;

            return binding;
        }

        public static Binding CreateCustomBindingBasicHTTP(BasicHttpBinding standardBinding, TimeSpan clockSkew)
        {
            var binding = new CustomBinding(standardBinding);

            var symmetricSecurityElement = binding.Elements.Find<SymmetricSecurityBindingElement>();
            // With Transport or None security no symmetric element is found, and the binding comes
            // back with its default skew.
            if (symmetricSecurityElement == null)
                return binding;
            symmetricSecurityElement.LocalClientSettings.MaxClockSkew = clockSkew;
            symmetricSecurityElement.LocalServiceSettings.MaxClockSkew = clockSkew;

            var communicationSecurityToken = (SecureConversationSecurityTokenParameters)symmetricSecurityElement.ProtectionTokenParameters;
            var bootStrapSecurityElement = communicationSecurityToken.BootstrapSecurityBindingElement;
            bootStrapSecurityElement.LocalClientSettings.MaxClockSkew = clockSkew;
            bootStrapSecurityElement.LocalServiceSettings.MaxClockSkew = clockSkew;

            return binding;
        }
    }
}
