using System.IO.Pipes;
using System.Security.Principal;

namespace Umbrella.Common.ApplicationCommunication.NamedPipe
{
    /*
    * https://learn.microsoft.com/ja-jp/dotnet/standard/io/asynchronous-anonymous-pipes
    * 
    * By default, anonymous pipes are available only to interactive users. 
    * 非同期のanonymous pipesは、インタラクティブなユーザのみ利用可能(default)
    * 
    * The PipeSecurity object is created and is configured to deny all from Everyone and Anonymous. 
    * PipeSecurityのオブジェクトを作成し、Everyone, AnonymousのすべてをDenyする
    * 
    * It is then configured to grant access to the Interactive User and to the Local System account. 
    * その後、Interactive UserとLocal System accountに対してアクセスを許可する
    * 
    * Granting or denying access on Everyone does not grant or deny access to Services. 
    * EveryoneのすべてあるいはNothingに対して許可のしてもしなくても、Service,Local System acountのアクセスは許可される
    * 
    * For Services to have access to pipes , the Local Service account must be specifically granted pipe access rights.
    * しかし、Service's Local System AccountのようにPipeのアクセス権限を持つ場合は、明示的に設定されなければならない。
    */
    static class NamedPipeSecurity
    {
        /// <summary>
        /// Builds access rules that deny nothing explicitly: Everyone and Anonymous lose their
        /// rules, interactive users get read and write, and Local Service gets full control.
        /// </summary>
        public static PipeSecurity CreateForInteractiveUsers(string pipeName)
        {
            PipeSecurity pipeSecurity;

            //Hack! to get PipeSecurity class object 
            using (var pipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 6, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                // A throwaway server instance is created only to obtain its default security
                // descriptor; it is disposed before the rules are changed.
                pipeSecurity = pipeStream.GetAccessControl();
            }

            //Remove Rule from Everyone SID
            SecurityIdentifier everyoneSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Purging removes both allow and deny rules for the SID, so Everyone keeps no access
            // granted here.
            pipeSecurity.PurgeAccessRules(everyoneSID);

            //Remove Rule from Anonymous users
            SecurityIdentifier anonymousSID = new SecurityIdentifier(WellKnownSidType.AnonymousSid, null);
            pipeSecurity.PurgeAccessRules(anonymousSID);

            //Interactive users read/write pipe stream
            SecurityIdentifier interactiveSID = new SecurityIdentifier(WellKnownSidType.InteractiveSid, null);
            pipeSecurity.AddAccessRule(new PipeAccessRule(interactiveSID, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

            //Service Manages named pipe
            SecurityIdentifier serviceSid = new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
            // Local Service needs an explicit grant, because rules on Everyone do not give
            // services pipe access.
            pipeSecurity.AddAccessRule(new PipeAccessRule(serviceSid, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));

            return pipeSecurity;
        }
    }
}
