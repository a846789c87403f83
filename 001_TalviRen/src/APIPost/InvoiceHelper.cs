/*
 * Asks the API to make an invoice for an id with a GET to Invoice/{id}; the response is disposed
 * unread and exceptions are swallowed, so callers only learn that the call finished.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using TalviRen.CustomModels;
using Newtonsoft.Json;

namespace TalviRen.APIPost
{
    public class InvoiceHelper
    {
        public async Task MakeInvoice(int Id) { 
            try
            { 
                string Url = "https://api.orderhub.example/api/Invoice/" + Id; 

                WebRequest request = WebRequest.Create(Url);
                using (WebResponse response = await Task.Run(async () => { return await request.GetResponseAsync(); }))
                { 
                }
            }
            catch (Exception e)
            { 
            }
        }
    }
}
