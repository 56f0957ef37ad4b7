<%@ WebService Language="C#" Class="AudioText.PostService.PostService" %>
