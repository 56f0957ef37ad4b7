/*
 * Abstract holder for a network endpoint and a host name, both set at construction, with the name
 * replaceable later. Retry count, timeout and limit start at zero and change only through their
 * setters.
 */
using System.Windows.Forms;

	internal abstract class EndpointInfo
	{
		
		private System.Net.IPEndPoint endPoint;
		private string hostName;
		private int retryCount;
		private int timeout;
		private int limit;

		protected EndpointInfo(System.Net.IPEndPoint endPt, string name)
		{
			endPoint=endPt;
			hostName=name;

		}
		
		internal System.Net.IPEndPoint GetEndPoint()
		{
			return endPoint;
		}
		
		internal string GetHostName()
		{	
			return hostName;
		}
		
		internal void SetHostName(string name)
		{
			this.hostName=name;
		}
		
		internal int GetRetryCount()
		{
			return retryCount;
		}
		
		internal void SetRetryCount(int size)
		{
			this.retryCount=size;
		}

		internal int GetTimeout()
		{
			return timeout;
		}

		internal void SetTimeout(int size)
		{
			this.timeout=size;
		}
		
		internal int GetLimit()
		{
			return limit;
		}

		internal void SetLimit(int size)
		{
			this.limit=size;
		}


	}
