<%@ WebService Language="C#" Class="AudioText.FileVersionService.FileVersionService" %>
