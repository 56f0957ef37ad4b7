<%@ WebService Language="C#" Class="AudioText.FileService.FileService" %>
