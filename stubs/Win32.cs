namespace CalvoTia.TE { }
