<%@ WebHandler Language="C#" Class="Vote.vote.GetCode" %>
