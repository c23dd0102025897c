// Script incorporé dans ComposantsJavaScript.dll, servi par WebResource.axd après le balisage de FakeControl.
document.write("<div>ModuleIncorpore.js : module incorpor\u00e9 charg\u00e9 et ex\u00e9cut\u00e9.</div>");
