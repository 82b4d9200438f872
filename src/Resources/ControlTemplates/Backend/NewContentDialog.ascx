<%@ Control Language="C#" %>
<div class="newContentDialog">New blog</div>
