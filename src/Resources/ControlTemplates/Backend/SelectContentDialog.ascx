<%@ Control Language="C#" %>
<div class="selectContentDialog">Select a blog</div>
