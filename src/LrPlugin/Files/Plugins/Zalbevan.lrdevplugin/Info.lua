-- Placeholder: the Lightroom-side plug-in is not part of this repository.
return {}
