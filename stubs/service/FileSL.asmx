<%@ WebService Language="C#" Class="AudioText.FileSL.FileSL" %>
