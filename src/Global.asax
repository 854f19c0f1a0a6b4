<%@ Application Language="C#" Inherits="LantaRex.Global" %>
