/*
 * Serves a small local HTTP interface inside the IDE. Requests reach DoRequest through the
 * ProtocolServer base. A goto request moves the editor to a file position through the shared
 * VSIDE, and any other path is answered with a file from the content next to this assembly.
 */
using System;
using ALBELOR.UI.Web;
using ALBELOR.UI;
using ALBELOR.Sys;
using ALBELOR.Net;
using System.IO;
using System.Reflection;

namespace ALBELOR.Sys.VSExtender
{
		public class WebService: ProtocolServer, IDisposable
		{
				const string DefaultFile="default.htm";
				FileContent _FileContent; // content from installed resources


				VSIDE _VSIDE;

				public void Dispose()
				{
						if(_VSIDE!=null)
						{
								_VSIDE.Dispose();
								_VSIDE=null;
						}
				}

				/// <summary>
				/// The fields are set up before Listen, so requests arriving right after listening
				/// starts find the IDE wrapper and file content ready.
				/// </summary>
				public WebService(string addrport,EnvDTE.DTE dte) 
				{
					_VSIDE=VSIDE.GetIDE(dte);
					string path=Assembly.GetExecutingAssembly().Location;
					string basepath=Path.GetDirectoryName(path);
					_FileContent=new FileContent(basepath);
					Extender.Log("basepath "+basepath);
					Listen(addrport);
				}

				protected override IProtocolResponse DoRequest(ProtocolRequest prequest)
				{
						IProtocolResponse response=base.DoRequest(prequest);
						HttpRequest request=prequest as HttpRequest;
						if(request==null) return response;
						if(!request.Ready) return null; // wait for rest

						// Matching ignores leading slashes and case, so "/GoTo" and "goto" both
						// reach HandleGoto; file lookups keep the original case.
						switch(request.Path?.TrimStart('/').ToLower())
						{
								case "goto":
								return HandleGoto(request);
						}
						return HandleFile(request.Path?.TrimStart('/'));
				}

				private HttpResponse HandleGoto(HttpRequest request)
				{
						string result="ok";
						try
						{
								// Missing or non-numeric line and pos parameters throw, and the
								// exception message then becomes the response body instead of
								// "ok".
								string path=request["path"];
								int line=int.Parse(request["line"]);
								int pos=int.Parse(request["pos"]);
								GotoLineInFile(path,line,pos);
						}
						catch(Exception ex)
						{
								result=ex.Message;
						}
						HttpResponse response=new HttpResponse(result,HttpCompressionModes.None);
						return response;
				}

				private void GotoLineInFile(string path,int line,int pos)
				{
						Extender.Log($"goto {path}({line},{pos})");
						_VSIDE.GotoLocationInPath(path, line, pos);
				}
				// Reacts on http requests for the documents in the web subfolder
				private HttpResponse HandleFile(string pathname)
				{
						// An empty or null path maps to default.htm; a file not found in the
						// content returns null.
						if(pathname==null||pathname==string.Empty) pathname=DefaultFile;
						Extender.Log("get file "+pathname);
						byte[] cont=_FileContent?[pathname];
						if(cont==null)
						{
								return null;
						}
						HttpResponse res=new HttpResponse();
						res.ContentType=MimeTypeMapper.GetMimeType(pathname);
						res.ContentBytes=cont;
						return res;
				}
		}
}
