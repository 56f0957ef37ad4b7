using System;using System.Collections.Generic;using System.IO;using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;using System.Text;using System.Xml;internal sealed class ServiceOptions{internal LoadStrategy cacheStore;internal StoreOptions loader;internal EvictionPolicyType evictionPolicy;internal ExpiryPolicyType expiryPolicy;internal SizeLimitSettings sizeLimits;internal ClockSource clock;private TimeSpan waitTime=TimeSpan.FromSeconds(3);
}
