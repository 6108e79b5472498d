// Stand-in for the system API (NationalInstruments.SystemApi) that ProxyRequestFactory plugs into:
// only the members that ProxyRequestFactory implements or reads, the framework's state plain and settable.
using System;
using System.IO;
using telravik.auth.client;

namespace NationalInstruments.SystemApi
{
    public interface IRequest
    {
        IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state);
        Stream EndGetRequestStream(IAsyncResult asyncResult);
        string TransformPostData(string postData);
        IAsyncResult BeginGetResponse(AsyncCallback callback, object state);
        string EndGetResponse(IAsyncResult asyncResult);
        void Abort();
    }

    public interface IRequestFactory
    {
        IRequest CreateOpenRequest(string host);
        IRequest CreateAuthenticatedRequest(string host);
        IRequest CreateEncryptedRequest(string host);
    }

    public class mxSysFramework
    {
        public NIAuthenticator Authenticator { get; set; }
        public string TargetMacAddress { get; set; }
        public bool IsTargetConnected { get; set; }
        public bool IsWebServerRunning { get; set; }
        public bool IsLocked { get; set; }
        public string LockPassword { get; set; }
    }
}
