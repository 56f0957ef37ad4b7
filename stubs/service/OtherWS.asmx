<%@ WebService Language="C#" Class="AudioText.OtherService.OtherWS" %>
