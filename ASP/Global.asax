<%@ Application ClassName="SiteApplication" Inherits="ASP.global_asax" %>
