// Stand-in for the AWS SDK's AmazonWebServiceResponse (Amazon.Runtime): the status of a storage call.
using System.Net;

namespace Amazon.Runtime
{
    public partial class AmazonWebServiceResponse
    {
        public HttpStatusCode HttpStatusCode { get; set; }

        public long ContentLength { get; set; }
    }
}
