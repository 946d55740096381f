using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
public class ExchangeCalendarService
{

    /// <summary>
    /// Uses Basic authentication over HTTPS, so the user name and password travel in every request
    /// header; the range is passed as given, with no time zone conversion.
    /// </summary>
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
    {
        // The EXCHANGE_EWS_URL environment variable points the service elsewhere.
        Uri endPointUri = new Uri(Environment.GetEnvironmentVariable("EXCHANGE_EWS_URL") ?? "https://outlook.office365.com/EWS/Exchange.asmx");
        BasicHttpBinding binding = new BasicHttpBinding {
            Security = new BasicHttpSecurity {
                Mode = BasicHttpSecurityMode.Transport,
                Transport = new HttpTransportSecurity {
                    ClientCredentialType = HttpClientCredentialType.Basic
                }
            }
        };

        EndpointAddress endPointAddress = new EndpointAddress(endPointUri);

        using Exchange365WS.ExchangeServicePortTypeClient service = new Exchange365WS.ExchangeServicePortTypeClient(binding, endPointAddress);

        service.ClientCredentials.UserName.UserName = username;
        service.ClientCredentials.UserName.Password = password;

        Exchange365WS.CalendarViewType calendarView = new Exchange365WS.CalendarViewType {
            StartDate = from,
            EndDate = to,
            MaxEntriesReturned = 500,
            MaxEntriesReturnedSpecified = true
        };

        return FindCalendarItems(service, calendarView);
    }

    /// <summary>
    /// Searches only the top level of the signed-in user's default calendar folder and expands
    /// recurring meetings into single entries through the calendar view.
    /// </summary>
    private static IEnumerable<CalendarItemType> FindCalendarItems(Exchange365WS.ExchangeServicePortTypeClient service, Exchange365WS.CalendarViewType calendarView)
    {
        // Create the request to FindItem
        Exchange365WS.FindItemType findItemRequest = new Exchange365WS.FindItemType {
            //  Define how items will be returned in response. Specifically, define which item shape to use with the request.
            ItemShape = new Exchange365WS.ItemResponseShapeType {
                BaseShape = Exchange365WS.DefaultShapeNamesType.Default
            },
            // Define which view should be used to locate items in a folder (for example, Shallow, Deep, or Associated).
            Traversal = Exchange365WS.ItemQueryTraversalType.Shallow,
            // Specify which folders to search for specific items. A search might include only one folder or a collection of folders.
            ParentFolderIds = new Exchange365WS.DistinguishedFolderIdType[] { new Exchange365WS.DistinguishedFolderIdType() },
            Item = calendarView,
        };

        // Identify which folder will be returned by setting the Distinguished Folder ID
        ((Exchange365WS.DistinguishedFolderIdType)findItemRequest.ParentFolderIds[0]).Id = Exchange365WS.DistinguishedFolderIdNameType.calendar;

        // Times in the response are kept to whole seconds.
        Exchange365WS.FindItemResponse findItemResponse = service.FindItem(new Exchange365WS.FindItemRequest(null, null, null, null, Exchange365WS.DateTimePrecisionType.Seconds, null, findItemRequest));

        // Only the first response message is checked, as the request names a single folder.
        if (findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != Exchange365WS.ResponseClassType.Success)
        {
            throw new Exception(string.Format("{0}: {1}", findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseCode, findItemResponse.FindItemResponse1.ResponseMessages.Items[0].MessageText));
        }

        Exchange365WS.ArrayOfRealItemsType root = (Exchange365WS.ArrayOfRealItemsType)((Exchange365WS.FindItemResponseMessageType)findItemResponse.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;
        // An empty range yields null Items, so an empty array is returned instead.
        if (root.Items == null)
            return new Exchange365WS.CalendarItemType[0];

        return root.Items.Cast<Exchange365WS.CalendarItemType>();
    }
}
